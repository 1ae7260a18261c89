/*
 * Connects the game, on Windows 10 only, to a child executable over a local TCP socket and uses it
 * for Bluetooth LE scanning, connecting and characteristic writes. Init prepares SocketManager,
 * registers a close handler and SocketReceivedMessage, then calls InitBLEProcess to open the
 * listener and launch the executable. Each incoming JSON frame is parsed into SocketMessageModel
 * and routed by MessageType to whichever listener delegate was last stored through the
 * Set...Listener methods. Outgoing commands go the other way: each builds a SocketMessageModel,
 * serializes it with JsonUtility and sends it through SocketManager. The enableBle setting is
 * persisted only as the presence or absence of one PlayerPrefs key.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Gpm.Common.ThirdParty.json.lib;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Nostalgia.NUI;
using UniRx;
using UniRx.Triggers;
using UniRx.Operators;
using System.Threading;
using UnityEngine;
using UnityThreading;
using Utils;
using Debug = UnityEngine.Debug;

namespace ANT
{
    /// <summary>
    /// Callers reach it through Instance, and all socket traffic goes through the SocketManager
    /// singleton.
    /// </summary>
    public class BLEPlus 
    {
        public static BLEPlus Instance => _Instance.Value;

        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safe mode builds the instance once, on the first
        /// read of Instance.
        /// </summary>
        private static readonly Lazy<BLEPlus> _Instance = new Lazy<BLEPlus>(() => new BLEPlus());


        //是否已经开启蓝牙
        public bool enableBle;

        #region DeviceSearch
        /// <summary>
        /// 当前是否支持blue
        /// </summary>
        public bool SupportBLE { get; set; }

        /// <summary>
        /// 蓝牙状态
        /// </summary>
        public bool BLEStatus { get; set; }

        /// <summary>
        /// 蓝牙状态改变回调
        /// </summary>
        Action<bool> _OnBLEStatusListener { get; set; }

        /// <summary>
        /// 当前扫描回来的回调
        /// </summary>
        Action<DeviceBLEBean> _OnScannedDeviceListener {get;set;}

        /// <summary>
        /// 当前链接状态改变回调
        /// </summary>
        Action<bool,DeviceBLEBean,bool> _OnConnectedDeviceListener {get;set;}

        /// <summary>
        /// 当前的链接或者扫描处理状态改变 
        /// </summary>
        Action<bool, DeviceBLEBean> _OnActiveDeviceListener { get; set; }

        /// <summary>
        /// Receives the characteristic type, the device id and the data string, in that order, from
        /// "Charaterictis" messages.
        /// </summary>
        Action<string,string,string> _OnCharacteristicChangedListener { get; set; }

        #endregion
        
        
        /// <summary>
        /// Only the existence of the key matters; its stored value is never read, because
        /// SaveSetting removes the key instead of storing a false value.
        /// </summary>
        public void LoadSetting()
        {
            //加上这个数据是为了区分第一次进来的数据
            if (PlayerPrefs.HasKey("EnableBluetooth"))
            {
                Instance.enableBle = true;
            }
            else
            {
                Instance.enableBle = false;
            }
        }

        /// <summary>
        /// Pairs with LoadSetting: enabled stores the key with value 1, disabled deletes it, so a
        /// later LoadSetting yields the same flag.
        /// </summary>
        public void SaveSetting()
        {
            //因为当前蓝牙的使用是全局范围，所以只需要存储一个key值即可，否则存储三个key
            if (Instance.enableBle)
            {
                PlayerPrefs.SetInt("EnableBluetooth",1);
            }
            else
            {
                PlayerPrefs.DeleteKey("EnableBluetooth");
            }
        }

        /// <summary>
        /// 链接子进程
        /// </summary>
        public void Init()
        {
            // Logs the system details; only the operating system string is used below.
            Debug.Log(SystemInfo.deviceModel);
            Debug.Log(SystemInfo.deviceType);
            Debug.Log(SystemInfo.deviceName);
            Debug.Log(SystemInfo.operatingSystem);

            // The OS string is lowercased before the match, so any capitalisation of "windows 10"
            // qualifies; on other systems Init only logs, and nothing here sets SupportBLE.
            if (SystemInfo.operatingSystem.ToString().ToLower().Contains("windows 10"))
            {
                // Starts the receive loop thread, which polls until IssueListen, called from
                // InitBLEProcess, has accepted a connection.
                SocketManager.Instance.Init();
                //断开
                SocketManager.Instance.SetWinFormCloseAction(() =>
                {
                    // The close action runs on the socket receive thread; Observable.WhenAll()
                    // with no sources is used as a single signal, and ObserveOnMainThread moves
                    // the body onto Unity's main thread, where the UI and game objects below can
                    // be touched.
                    Observable.WhenAll().ObserveOnMainThread().Subscribe((_) =>
                    {
                        Debug.Log("------------->>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>----->>>>>>>>>>>>>>>>>>>>>");
                        //先数据库中先解绑
                        BLEBridge.manager.UnlinkAllDevice();

                        // Any exception from the UI lookups is swallowed, so a missing
                        // DeviceUICtrl instance just skips the prompt.
                        try
                        {
                            //如果是在练习马上
                            if (DeviceUICtrl.instance.gameObject.activeInHierarchy)
                            {
                                // The prompt appears only when the device UI is active and BLE is
                                // both supported and enabled in settings; OK relaunches through
                                // InitBLEProcess, Cancel does nothing.
                                if (SupportBLE && enableBle)//表明当前蓝牙支持且设置中开启
                                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_1000"), InitBLEProcess,
                                        () => { }, I18N.manager.GetText("OK"), I18N.manager.GetText("Cancel"));
                            }


                        }
                        catch
                        {
                        }

                    });
                });
                // SocketManager adds handlers with +=, so calling Init more than once registers
                // this handler and the close action again.
                SocketManager.Instance.SetReceiveMsgAction(SocketReceivedMessage);

                //链接子进程
                InitBLEProcess();
            }
        }

        /// <summary>
        /// Opens the listener first and only then launches the executable that is expected to
        /// connect to it.
        /// </summary>
        public void InitBLEProcess()
        {
            SocketManager.Instance.IssueListen();
            Process process = new Process();
            // The path is joined with backslashes, so it only resolves on Windows, which matches
            // the Windows-10 check in Init.
            process.StartInfo.FileName = Application.dataPath + "\\DordeFen\\DordeFen.exe";
            try
            {
                // A failed start is swallowed; the only trace is that IsConnected stays false,
                // which CheckBLEModuleStatus tests.
                process.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 检查BLEModule是否ok，用于在练习模式下进行检查
        /// </summary>
        public void CheckBLEModuleStatus()
        {
            // After a 3-second delay, if the device UI is active, BLE is supported and no stream
            // exists yet, the user is offered a relaunch; unlike the close handler, enableBle is
            // not checked here.
            Observable.Timer(TimeSpan.FromSeconds(3)).Subscribe(_ =>
            {
                try
                {
                    //如果子进程启动失败而且支持BLE,而且连接状态断开，就启动蓝牙的IM状态
                    if (DeviceUICtrl.instance.gameObject.activeInHierarchy && SupportBLE && !SocketManager.Instance.IsConnected())
                    {
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_1000"), Instance.InitBLEProcess,
                            () => { }, I18N.manager.GetText("OK"), I18N.manager.GetText("Cancel"));
                    }
                }

                catch
                {
                }
            });
        }

        /// <summary>
        /// Runs on the socket receive thread, once per complete JSON frame; any exception inside,
        /// including one thrown by a listener that was never set, is caught below, and the loop
        /// goes on.
        /// </summary>
        private  void SocketReceivedMessage(string msg)
        {
            try
            {
                SocketMessageModel socketMessageModel = JsonUtility.FromJson<SocketMessageModel>(msg);

                switch (socketMessageModel.MessageType)
                {
                    case "SocketUtilInit":
                        Debug.Log("BLEPlus    Socket    ReceivedMessage    :    " + msg);
                        break;

                    // A true status also sets SupportBLE; a false status leaves it as it was, so
                    // once supported it stays supported. The listener is called on the receive
                    // thread.
                    case "BLEStatus":
                        BLEStatus = socketMessageModel.BLEStatus;
                        if (BLEStatus) SupportBLE = true;
                        if (_OnBLEStatusListener != null) _OnBLEStatusListener(BLEStatus);
                        break;

                    case "ScanedDevice":
                        // ScanDeviceModel carries a nested JSON string, so the device bean needs a
                        // second parse.
                        DeviceBLEBean deviceBleBean = JsonUtility.FromJson<DeviceBLEBean>(socketMessageModel.ScanDeviceModel);
                       
                        if (_OnScannedDeviceListener != null && deviceBleBean != null)
                        {
                            // Only scan results are moved to the main thread before the listener
                            // runs; the captured bean is passed along.
                            Observable.WhenAll().ObserveOnMainThread().Subscribe(v => _OnScannedDeviceListener(deviceBleBean));
                        }
                        break;

                    case "DeviceConnect":
                        
                        DeviceBLEBean bean2 = JsonUtility.FromJson<DeviceBLEBean>(socketMessageModel.ScanDeviceModel);
                        // Mapping to (connected, bean, third flag): 0 gives (false, bean, true), 1
                        // gives (true, bean, false), 2 gives (false, bean, false); any other value
                        // calls nothing. These calls stay on the receive thread.
                        int connectStatus = socketMessageModel.ConnectStatus;
                        switch (connectStatus)
                        {
                            case 0:
                                _OnConnectedDeviceListener(false, bean2,true);
                                break;

                            case 1:
                                _OnConnectedDeviceListener(true, bean2,false);
                                break;

                            case 2:
                                _OnConnectedDeviceListener(false, bean2,false);
                                break;
                        }

                        Debug.Log("BLEPlus    Socket    ReceivedMessage    :    " + msg);

                        break;

                    case "Charaterictis":

                        Debug.Log("BLEPlus    Socket    ReceivedMessage    Charaterictis    :    " + msg);
                        // The model's fields are passed as type, device id, data, the order the
                        // listener setter expects.
                        _OnCharacteristicChangedListener(socketMessageModel.CharaterictisType,socketMessageModel.DeviceId,
                            socketMessageModel.CharaterictisTypeData);
                        break;


                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // The error is only written to the console; the message is dropped.
                Console.WriteLine(e);
            }
        }

        #region Set

        /// <summary>
        /// SocketManager.SendMessage returns quietly when there is no stream, so any command sent
        /// before the child process connects is lost.
        /// </summary>
        private  void SendSocketMessage(string str)
        {
            SocketManager.Instance.SendMessage(str);

        }

        /// <summary>
        /// 开始扫描
        /// </summary>
        public  void OnDeviceScanStart()
        {
            // Only MessageType is set; JsonUtility still writes every public field, so the others
            // go out with their default values.
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "ScanStart"
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);

        }

        /// <summary>
        /// 关闭扫描
        /// </summary>
        public  void OnDeviceScanStop()
        {
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "ScanStop"
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);

        }

        /// <summary>
        ///在现有基础上链接
        /// </summary>
        public  void OnDeviceConnect(string deviceId)
        {
            // The connect, start-game connect, reload and disconnect commands differ only in their
            // MessageType string and all carry just the device id.
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "DeviceConnect",
                DeviceId = deviceId
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);
        }

        /// <summary>
        /// 练习界面开始前链接
        /// </summary>
        public void OnDeviceConnectByStartGame(string deviceId)
        {
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "DeviceConnectByStartGame",
                DeviceId = deviceId
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);
        }
        
        /// <summary>
        /// 销毁当前所有链接，重新创建链接
        /// </summary>
        public void OnDeviceConnectReload(string deviceId)
        {
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "DeviceReloadConnect",
                DeviceId = deviceId
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);
        }
        /// <summary>
        /// 断开链接
        /// </summary>
        public  void OnDeviceDisConnect(string deviceId)
        {
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "DeviceDisConnect",
                DeviceId = deviceId
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);

        }

        /// <summary>
        /// 操作!!
        /// </summary>
        public  void OnWriteCharaterictis(string deviceId,byte[] message, bool supportWahoo)
        {
            // The payload travels as uppercase hex, for example bytes 0xAE, 0x00 become "AE00"; a
            // null array becomes an empty string, and the boolean flag is sent alongside.
            SocketMessageModel socketMessageModel = new SocketMessageModel
            {
                MessageType = "WriteCharaterictis",
                DeviceId = deviceId,
                SendMessage = ToHexString(message),
                SupportWahoo = supportWahoo
                
            };
            string s = JsonUtility.ToJson(socketMessageModel);
            SendSocketMessage(s);
        }
        #endregion

        #region ActionKit

        /// <summary>
        /// Each setter replaces the stored delegate instead of adding to it, so only the last
        /// registered listener for each event is called.
        /// </summary>
        public void SetBLEStatusListener(Action<bool> action)
        {
            _OnBLEStatusListener = action;
        }

        public void SetBLEScanListener(Action<DeviceBLEBean> action)
        {
            _OnScannedDeviceListener = action;
        }

        public void SetActiveDeviceListener(Action<bool, DeviceBLEBean> action)
        {
        }
        public void SetConnectedDeviceListener(Action<bool, DeviceBLEBean, bool> action)
        {
            _OnConnectedDeviceListener = action;
        }

        public void SetDisConnectedDeviceListener(Action<bool, string> action)
        {
        }

        public  void SetCharacteristicChangedListener(Action<string, string, string> action)
        {
            _OnCharacteristicChangedListener = action;
        }

        #endregion

        #region Other
        /// <summary>
        /// Produces lowercase hex, for example 0xAE, 0x01 gives "ae01", whereas ToHexString
        /// produces uppercase; the capacity is exactly two characters per byte.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

          /// <summary>
          /// Produces two uppercase hex digits per byte and returns an empty string for a null
          /// array instead of throwing.
          /// </summary>
          public static string ToHexString(byte[] bytes) // 0xae00e712 -> "AE00E712"
            {
                string hexString = string.Empty;
                if (bytes != null)
                {
                    StringBuilder strB = new StringBuilder();

                    foreach (byte b in bytes)
                    {
                        strB.Append(b.ToString("X2"));
                    }
                    hexString = strB.ToString();
                }
                return hexString;
            }
        #endregion



    }


}
