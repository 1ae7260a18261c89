/*
 * Holds subscription, trial and device-activation state. Parsers fill subInfoList and
 * subscribeTime from server JSON, and the time checks compare server time against stored expiry
 * values. Activation runs in a fixed order. CheckActive builds the device JSON, snapshots the
 * device and stores the log reply. Next, ShouldActive and CheckDeviceStatus read that reply. Last,
 * SendActiveRequest posts the stored body and reconnects the snapshot. Because the class is not a
 * MonoBehaviour, every coroutine runs on GameController.manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using IxroTia;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

/// <summary>
/// One subscription offer. discountPirce is 0 when the server's discount field is missing or can't
/// be cast.
/// </summary>
[Serializable]
public class SubscribeInfo {
    public int month;
    public float originalPrice;
    public float discountPirce;
    public string goodId;
}

public class BindingInfo {
    public string partner;
    public long bindingTime;
}

public class SubscribeManager {
    /// <summary>
    /// 缓存从服务器获取的试用到期时间
    /// </summary>
    public long subscribeTime;
    /// <summary>
    /// 缓存商店的试用到期时间
    /// </summary>
    public long shopExpiredTime { get { return GameController.manager.expShopMan.expiredAt; } }
    /// <summary>
    /// 订阅的包月数据
    /// </summary>
    public List<SubscribeInfo> subInfoList = new List<SubscribeInfo>();
    /// <summary>
    /// GetGiantState searches this list.
    /// </summary>
    public List<BindingInfo> bindingInfoList = new List<BindingInfo>();
    /// <summary>
    /// 试用到期时间的间隔
    /// </summary>
    public const long expireTime = 10*24*60*60*1000;
    /// <summary>
    /// Set to the activation snapshot when the prompt's confirm lambda in CheckDeviceStatus runs.
    /// </summary>
    public DeviceStatus TmpDevice;
    /// <summary>
    /// Snapshot written by CheckActive. SendActiveRequest reads it on success to reconnect, then
    /// clears it, so it reconnects once per snapshot.
    /// </summary>
    DeviceStatus _tempStatus;
    /// <summary>
    /// StartBindGiant opens nothing while this is empty. CheckDeviceStatus fills it from a binding
    /// reply.
    /// </summary>
    public string giantBindingUrl = "";
    /// <summary>
    /// 新用户距离判断
    /// </summary>
    public float newUserDistance;
    /// <summary>
    /// 是否新用户
    /// </summary>
    public bool isNewUser;
    public bool canRiding = true;

    /// <summary>
    /// 返回激活请求的结果
    /// </summary>
    LitJson.JsonData activeJsonData;
    /// <summary>
    /// UTF-8 JSON body built by CheckActive. It is sent to the log endpoint there and again to the
    /// activate endpoint by SendActiveRequest.
    /// </summary>
    byte[] activeCodeByte;
    DeviceType _activeDeviceType;
    /// <summary>
    /// Only one counter may run at a time, because every counter writes the same timer field.
    /// </summary>
    Coroutine countCoroutine;
    /// <summary>
    /// 激活设备的计时器
    /// </summary>
    float timer;

    /// <summary>
    /// Any exception makes this false: no reply stored yet (null), a missing key, or a non-string
    /// value.
    /// </summary>
    public bool ShouldActive {
        get {
            try {
                return (string)activeJsonData["type"] == "activate";
            } catch (Exception) {
                return false;
            }   
        }
    }
    /// <summary>
    /// 绑定巨人账号状态查询
    /// </summary>
    /// <returns></returns>
    public bool GetGiantState() {
        // Linear scan that returns on the first entry whose partner equals the literal. An empty
        // list gives false.
        for (int i = 0; i < bindingInfoList.Count; i++) {
            if (bindingInfoList[i].partner == "giant") {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// 获取后台对应的订阅商品的列表
    /// </summary>
    /// <param name="data"></param>
    public void ParseSubData(LitJson.JsonData data) {
        Debug.Log(data.ToJson());
        // The list is cleared first, then rebuilt. If a cast throws part-way, the list keeps only
        // the offers added before it.
        subInfoList.Clear();
        for (int i = 0; i < data.Count; i++) {
            SubscribeInfo info = new SubscribeInfo();
            info.month = (int)data[i]["months"];
            info.originalPrice = (float)data[i]["original"];
            try {
                // Only the discount has a fallback. The other fields have no catch, so their
                // exceptions reach the caller.
                info.discountPirce = (float)data[i]["discount"];
            } catch (Exception) {
                info.discountPirce = 0;
            }
            info.goodId = (string)data[i]["good_id"];
            subInfoList.Add(info);
        }
    }
    /// <summary>
    /// 获取试用到期时间
    /// </summary>
    /// <param name="data"></param>
    public void ParseTimeData(LitJson.JsonData data) {
        Debug.Log(data.ToJson());
        try {
            // A missing or non-long expired_at resets the time to 0. Every subscription check then
            // reads as expired.
            subscribeTime = (long)data["expired_at"];
        } catch (Exception) {
            subscribeTime = 0;
        }
    }
    /// <summary>
    /// 激活设备发送请求
    /// </summary>
    public void SendActiveRequest(Util.NoneParamFunction successCallback = null, Util.NoneParamFunction failCallback = null) {
        // The body is copied into locals at call time, so a later CheckActive can't change this
        // request. _tempStatus, however, is read only when the response arrives.
        byte[] bytes = activeCodeByte;
        DeviceType type = _activeDeviceType;
        //这里发送的SN是全部的SN
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/device/activate", GameController.manager.serverToken, bytes, (LitJson.JsonData jdata) => {
            Debug.Log(jdata.ToJson());
            // The server's new expiry time replaces the cached one before any UI or callbacks run.
            subscribeTime = (long)jdata["expired_at"];
            
            GameController.manager.loadingUI.Hide();
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("GKC_868"));
            GameController.manager.subscribeMan.isNewUser = false;

            if (successCallback!=null) {
                successCallback();
            }
            // The reconnect always uses ANT mode. Model and deviceNum are cast to ushort and
            // transimissionType to byte.
            if (_tempStatus != null) {
                ScanDeviceBean device = new ScanDeviceBean()
                {
                    DeviceMode = DeviceMode.ANT,
                    DeviceAntBean = new DeviceANTBean()
                    {
                        UUID = _tempStatus.UUID,
                        Name = _tempStatus.Name,
                        ModelNumber = (ushort)_tempStatus.Model,
                        DeviceNumber = (ushort)_tempStatus.deviceNum,
                        TransmissionTypeID = (byte)_tempStatus.transimissionType
                    }
                };
                BLEBridge.manager.Connect(type, device);
                // Clearing the snapshot stops a later success from reconnecting the same device
                // again.
                _tempStatus = null;
            }
        }, (long code) => {
            // A 422 shows its own alert first. The general failure alert is shown for every code,
            // including 422.
            if (code == 422) {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("GKC_867"));
            }
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("GKC_869"));
            Debug.Log(code);
            GameController.manager.loadingUI.Hide();
            if (failCallback != null) {
                failCallback();
            }
        }, null));
    }
    /// <summary>
    /// 检测设备状态
    /// </summary>
    /// <param name="confirmCallback"></param>
    /// <param name="cancelCallback"></param>
    public void CheckDeviceStatus(Util.NoneParamFunction confirmCallback = null, Util.NoneParamFunction cancelCallback = null) {
        // CheckActive's log request must have succeeded first. While activeJsonData is null, the
        // IDictionary cast makes Contains throw.
        var jsData = activeJsonData;
        var type = _activeDeviceType;
        if (((IDictionary)jsData).Contains("type")) {
            string typeStr = (string)jsData["type"];
            if (typeStr == "activate") {
                // The lambda named confirm invokes cancelCallback, and the lambda named cancel
                // invokes confirmCallback. Which button runs each depends on ShowWithText's
                // argument order.
                Util.NoneParamFunction confirm = () => {
                    TmpDevice = _tempStatus;
                    GameStatusManager.Inst().GetReducer<IndexReducer>().SetDotStatus(DotType.Subscribe, true);
                    if (cancelCallback != null) {
                        cancelCallback();
                    }
                };
                Util.NoneParamFunction cancel = () => {
                    GameController.manager.loadingUI.ShowWithText("");
                    if (confirmCallback != null) {
                        confirmCallback();
                    }
                };
                GameController.manager.infoConfirmAlert.ShowWithText((string)jsData["content"], cancel, confirm,I18N.manager.GetText("GKC_864"), I18N.manager.GetText("GKC_865"));
            } else if (typeStr == "binding") {
                // The link is saved before the prompt, so StartBindGiant can open it if the user
                // accepts. Declining does nothing, and any other type value shows no prompt.
                giantBindingUrl = (string)jsData["link"];
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("AskGiantBind"), () => {
                    StartBindGiant();
                }, () => {
                }, I18N.manager.GetText("ConfirmBind"), I18N.manager.GetText("NotBind"));
            }
        }
    }
    /// <summary>
    /// 检测设备状态, 判读是否新用户
    /// </summary>
    public void CompareTimeAndAskToPay() {
        // The prompt appears only when CompareSubscribeTime decides to run its callback. Accepting
        // opens the subscription UI, and cancelling unlinks every device.
        CompareSubscribeTime(() =>
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("GKC_874"), () =>
            {
                GameController.manager.subscribeUI.gameObject.SetActiveFast(true);
            }, () =>
            {
                //如果取消就断开连接
                BLEBridge.manager.UnlinkAllDevice();
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("GKC_876"));
            }, I18N.manager.GetText("GKC_875"), I18N.manager.GetText("Cancel"));
        });
    }

    public bool IsDuringExperienceTime()
    {
        // expiredAt is scaled by 1000 before the comparison; for example, 5,000 becomes 5,000,000.
        return NetworkController.manager.GetServerTime(Time.fixedTime) < shopExpiredTime * 1000;
    }

    /// <summary>
    /// 是否处于订阅期 兼容了体验期(用于骑行提示是否开通订阅服务)
    /// </summary>
    /// <returns></returns>
    public bool IsDuringSubscribeTime() {
        // A user counts as subscribed while either the paid period or the shop trial period is
        // still running.
        return NetworkController.manager.GetServerTime(Time.fixedTime) < subscribeTime*1000
            || IsDuringExperienceTime();
    }

    /// <summary>
    /// 是否真正处于订阅时间
    /// </summary>
    /// <returns></returns>
    public bool IsDuringSubscribeTimeDisplay()
    {
        // Unlike IsDuringSubscribeTime, this ignores the trial period, so only a paid subscription
        // counts.
        return NetworkController.manager.GetServerTime(Time.fixedTime) < subscribeTime * 1000;
    }

    public void CompareSubscribeTime(Util.NoneParamFunction callback = null) {
        //骑行的时候如果订阅，但是当前时间比订阅时间小或者是新用户，就走这一步
        float currentDis = BikeManager.manager == null ? 0 : BikeManager.manager.GetPlayer().AccumulateDistance;
        // Example: with newUserDistance 40 and currentDis 60,000, the check is (40,000 + 60,000) /
        // 1000 = 100 ≥ 100, so freeDis is true. It is only true for new users. A null BikeManager
        // counts as a distance of 0.
        bool freeDis = GameController.manager.subscribeMan.isNewUser && ((GameController.manager.subscribeMan.newUserDistance * 1000) + currentDis) / 1000 >= 100;

        //判断和体验期时间判断
        bool result = IsDuringSubscribeTime();
        // The callback runs when neither period is active. It also runs for a new user past the
        // distance limit, even while subscribed.
        if (!result || freeDis) {
            if (callback != null) {
                callback();
            }
        }
    }
    /// <summary>
    /// 查询设备激活状态  如果有激活需求 直接返回
    /// </summary>
    /// <param name="st"></param>
    /// <param name="successCallback"></param>
    /// <param name="failCallback"></param>
    /// <returns></returns>
    public IEnumerator CheckActive(DeviceStatus st, DeviceType type, Util.NoneParamFunction successCallback, Util.NoneParamFunction failCallback = null) {
        Debug.Log("st.MPASStatus : " + st.MPASStatus);
        // Any status other than 1 exits at once: no loading UI, no request and neither callback.
        if (st.MPASStatus != 1) {
            yield break;
        }
        GameController.manager.loadingUI.ShowWithText("");
        if (countCoroutine != null) {
            GameController.manager.StopCoroutine(countCoroutine);
        }
        // Any earlier counter is stopped first, so only this one advances timer.
        countCoroutine = GameController.manager.StartCoroutine(SearchTimeCount());
        yield return new WaitUntil(() =>
        {
            // The wait ends when the device's manufacturer is not the one checked, or its serial
            // number has arrived, or after about 3 seconds.
            bool overTime = timer >= 3;
            if (overTime) {
                GameController.manager.StopCoroutine(countCoroutine);
            }
            //如果是KOMODO设备 Device.MTU 请求成功了才返回 也就是 st.serial_number_string有序列号了
            return (st._DeducedManu != 0x6B || (st._DeducedManu == 0x6B && st.serial_number_string != "")) || overTime;
        });

        // SendActiveRequest reads this stored type later.
        _activeDeviceType = type;

        StringBuilder data = new StringBuilder();
        LitJson.JsonWriter writer = new LitJson.JsonWriter(data);
        writer.WriteObjectStart();
        writer.WritePropertyName("type");
        writer.Write((int)type);
        writer.WritePropertyName("protocol");
        // ANT devices send "0" and every other mode sends "1".
        writer.Write(st.DeviceMode == DeviceMode.ANT ? "0" : "1");

        writer.WritePropertyName("manufacturerID");
        writer.Write(st._DeducedManu);
        writer.WritePropertyName("modelNo");
        writer.Write(st.Model);
        // Trim is called on serial_number_string, so it must not be null. A blank serial omits the
        // SN property.
        if (st.serial_number_string.Trim().Length!=0) {
            writer.WritePropertyName("SN");
            // D3 pads the model to at least three digits. For example, model 25 with serial
            // "12345" gives "025012345", and model 1234 stays "1234".
            string sn = st.Model.ToString("D3") + "0" + st.serial_number_string;
            writer.Write(sn);
        }

        writer.WritePropertyName("name");
        writer.Write(st.Name);
        writer.WritePropertyName("deviceNum");
        writer.Write(st.deviceNum);
        writer.WritePropertyName("transimissionType");
        writer.Write(st.transimissionType);
        writer.WritePropertyName("manufactuner_name_string");
        writer.Write(st.manufactuner_name_string);
        writer.WritePropertyName("model_number_string");
        writer.Write(st.model_number_string);
        writer.WriteObjectEnd();
        // This exact body is sent to the log endpoint below and later to the activate endpoint.
        activeCodeByte = Encoding.UTF8.GetBytes(data.ToString());
        // The snapshot is copied field by field before CompareSubscribeTime may unlink the device.
        // This keeps the reconnect data intact after the original status changes.
        _tempStatus = new DeviceStatus();
        _tempStatus.Name = st.Name;
        _tempStatus.UUID = st.UUID;
        _tempStatus.refCount = st.refCount;
        _tempStatus.connectStatus = st.connectStatus;
        _tempStatus.Model = st.Model;
        _tempStatus.deviceNum = st.deviceNum;
        _tempStatus.transimissionType = st.transimissionType;
        _tempStatus.serial_number_string = st.serial_number_string;
        _tempStatus.manufactuner_name_string = st.manufactuner_name_string;
        _tempStatus.model_number_string = st.model_number_string;
        _tempStatus.MPASStatus = st.MPASStatus;
        //无试用期且非订阅用户
        CompareSubscribeTime(() => {
            //真的要断开连接，因为数据已经转存，而
            BLEBridge.manager.UnlinkDevice(type);
        });
        // The log request is sent even when the device was just unlinked. Its reply becomes
        // activeJsonData for ShouldActive and CheckDeviceStatus.
        yield return GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/device/log", GameController.manager.serverToken, activeCodeByte, (LitJson.JsonData jdata) => {
            Debug.Log(jdata.ToJson());
            activeJsonData = jdata;
            //订阅用户不用提示试用服务
            GameController.manager.loadingUI.Hide();
            if (successCallback != null) {
                successCallback();
            }
        }, (long code)=> {
            Debug.LogError(code);
            GameController.manager.loadingUI.Hide();
            if (failCallback != null) {
                failCallback();
            }
        }, null));
    }
    /// <summary>
    /// 激活设备的倒计时
    /// </summary>
    /// <returns></returns>
    IEnumerator SearchTimeCount() {
        // StartCoroutine runs this up to the first yield straight away. So timer is already 0
        // before CheckActive's WaitUntil first checks it.
        timer = 0;
        while (true) {
            yield return new WaitForSecondsRealtime(1);
            // One step per real-time second, so timeScale does not slow the timeout.
            timer++;
        }
    }
    /// <summary>
    /// 开始绑定巨人账号
    /// </summary>
    public void StartBindGiant() {
        // Does nothing until CheckDeviceStatus has saved a binding link.
        if (giantBindingUrl != "") {
            Application.OpenURL(giantBindingUrl);
        }
    }
}
