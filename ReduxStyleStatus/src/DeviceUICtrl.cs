/*
 * Drives the device-connection screen, which has three panels: a main panel with one button per
 * sensor type, a search panel listing discovered sensors, and a default panel for choosing which
 * linked device supplies power data. Pressing a type button either unlinks the device already
 * linked for that type, or opens the search panel and starts a scan one frame later. Scan results
 * arrive two ways: from the discovery callback registered at the end of Start, and from polling
 * filtered devices every frame in Update. Both add list entries to one dictionary, so each device
 * is listed only once. Update also watches the device being connected and gives up after 20
 * seconds, and the Next button closes, skips ahead or opens the default panel depending on how
 * many data sources are linked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ANT;
using Device;
using DeviceUI;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class DeviceUICtrl : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; a later copy destroys its own GameObject.
    /// </summary>
    public static DeviceUICtrl instance;

    public Util.NoneParamFunction onClose;
    public Util.NoneParamFunction onNext;
    public GoActivePanel _GoActivePanel;

    /// <summary>
    /// Title keys for the search panel, indexed by the numeric value of the device type being
    /// searched.
    /// </summary>
    private readonly string[] searchTitleStr = new string[]
    {"FECEquipment", "PowerDeviceDropDown", "SpeedDeviceDropDown", "BLS_141", "BLS_140", "BLS_139"};

    /// <summary>
    /// Description keys, indexed the same way as searchTitleStr.
    /// </summary>
    private readonly string[] searchDescStr = new string[]
    {"BLS_142", "BLS_143", "BLS_144", "BLS_145", "BLS_146", "BLS_147"};

    //new ui components
    public Button toggleBleBtn;
    public Button nextBtn;
    public Button exitBtn;
    public Button backBtn;
    public Button searchBack;

    public Button upgradeBtn;

    public Button swapBtn;
    public GameObject mainPanel;
    public GameObject searchPanel;
    public GameObject defaultPanel;

    public Text searchDescText;
    //new ui logic
    public GameObject[] noDevice;

    public Button[] selectDeviceBtns;
    /// <summary>
    /// Whichever of mainPanel or defaultPanel was visible when a search opened; searchBack shows it
    /// again.
    /// </summary>
    private GameObject backObj;
    public List<Button> searchButtons = new List<Button>();

    public ANTBLEStatueUI[] AntbleStatueUIs;

    public GameObject SearchButtonsParent;
    public Device.DeviceTypeItem DeviceTypeItem;

    public GameObject searchItemParent;
    public SearchItem itemPrefab;
    /// <summary>
    /// Numeric DeviceType of the current search; it filters scan results and is the type a chosen
    /// entry is linked as.
    /// </summary>
    public int currentSearchType;
    /// <summary>
    /// UUID of the device awaiting connection; Update watches it while it is not empty and clears
    /// it on success, failure or timeout.
    /// </summary>
    public string connectingUUID;

    public Text typeText;

    public Text titleText;
    public Text desText;

    public Button androidLocationSettingBtn;

    public GameObject[] noDevicePrompts;
    /// <summary>
    /// The prompt shown after 30 seconds without results; Start picks the first of noDevicePrompts.
    /// </summary>
    private GameObject noDevicePrompt;
    public GameObject loadingPrompt;

    /// <summary>
    /// Search list entries by UUID (BLE entries by the discovery dictionary key), so a device seen
    /// again updates its entry instead of adding one; cleared when a search opens and in
    /// searchBack.
    /// </summary>
    private readonly Dictionary<string, SearchItem> _ScanDeviceItemDic = new Dictionary<string, SearchItem>();

    /// <summary>
    /// Seconds of searching with no results, reset when a search starts or is left.
    /// </summary>
    public float searchTimer;
    /// <summary>
    /// Seconds since the current connection attempt began; past 20 the attempt is abandoned.
    /// </summary>
    public float connectTimer;
    
    /// <summary>
    /// Static, so it outlives this component; while true, Next no longer takes the shortcut to
    /// onNext when the saved default device is still linked.
    /// </summary>
    public static bool forceShowPowerSelect = false;

    public DeviceUpgradeDialog deviceUpgrade;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            if (instance != this)
            {
                Destroy(this.gameObject);
            }
        }
    }

    private void OnEnable()
    {
        // Reset so the loading and no-device prompts start again when the screen reappears.
        _NoScanDevices = true;
        mainPanel.SetActive(true);
        searchPanel.SetActive(false);
        defaultPanel.SetActive(false);
        titleText.text = I18N.manager.GetText("BLS_149");
        desText.text = I18N.manager.GetText("BLS_150");
        ANT.BLEPlus.Instance.CheckBLEModuleStatus();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {
        // One type button is created per entry, in this order.
        DeviceType[] devicesType = { DeviceType.Fec, DeviceType.Power, DeviceType.Speed, DeviceType.Heart, DeviceType.Cadence };
        foreach (var type in devicesType)
        {
            var item = Instantiate(DeviceTypeItem, SearchButtonsParent.transform);
            item.SetDeviceType(type);
            // Removes any listeners already on the prefab's button so only the handler below runs
            // on click.
            item.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();

            item.gameObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                // This integer indexes searchTitleStr and searchDescStr and becomes
                // currentSearchType.
                var t = (int)type;

                // A type that already has a linked device acts as a disconnect toggle: the click
                // unlinks it and no search starts.
                if (BLEBridge.manager.GetDeviceInfoByType((DeviceType)t) != null)
                {
                    BLEBridge.manager.UnlinkDevice((DeviceType)t);
                    return;
                }
                typeText.text = I18N.manager.GetText(searchTitleStr[t]);

                // A search needs at least one radio; when both ANT and BLE report off, an alert is
                // shown instead.
                if (!BLEBridge.manager.ANTStatus && !ANT.BLEPlus.Instance.BLEStatus)
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_751"));
                    return;
                }

                BLEBridge.manager.SearchOperation(false);

                searchPanel.SetActive(true);

                PlayBLEAnim();
                backObj = mainPanel.activeSelf ? mainPanel : defaultPanel;
                backObj.SetActive(false);

                _ScanDeviceItemDic.Clear();

                // Stops any running scan or connect; pause_re_connect stays true until searchBack
                // resets it.
                BLEBridge.manager.StopScanAndConnect();
                BLEBridge.manager.pause_re_connect = true;
                BLEBridge.manager.devicesString = "";
                // The scan runs a frame later in DelayScanning; the stored handle lets searchBack
                // stop it before it runs.
                scanningCoroutine = StartCoroutine(DelayScanning(t));
                searchTimer = 0f;
                Debug.Log(t);

                searchDescText.text = I18N.manager.GetText(searchDescStr[t]);

                currentSearchType = t;
            });
            searchButtons.Add(item.gameObject.GetComponent<Button>());
        }

        noDevicePrompts[0].SetActive(false);
        noDevicePrompts[1].SetActive(false);
        noDevicePrompt = noDevicePrompts[0];

        swapBtn.gameObject.SetActiveFast(false);
        // Refused while a BikeManager exists; otherwise the index reducer turns device status off,
        // shows the Index page and opens the sport type panel.
        swapBtn.onClick.AddListener(() =>
        {
            if (null != BikeManager.manager)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_153"));
                return;
            }
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetDeviceStatus(false);
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetSportTypePanelStatus(true);
        });

        upgradeBtn.onClick.AddListener(() =>
        {
            deviceUpgrade.gameObject.SetActive(true);
        });

        exitBtn.onClick.AddListener((() =>
        {
        }));

        // The label names the action a click will take, the opposite of the current enableBle
        // setting.
        if (ANT.BLEPlus.Instance.enableBle == false)
            toggleBleBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("OpenBLE");
        else
            toggleBleBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("CloseBLE");
        toggleBleBtn.onClick.AddListener(() =>
        {
            // Turning BLE off clears the enable, support and status flags, saves, and tears down
            // the socket manager; turning it on saves and reinitialises BLEPlus.
            if (ANT.BLEPlus.Instance.enableBle == true)
            {
                toggleBleBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("OpenBLE");
                ANT.BLEPlus.Instance.enableBle = false;
                ANT.BLEPlus.Instance.SupportBLE = false;
                ANT.BLEPlus.Instance.BLEStatus = false;

                ANT.BLEPlus.Instance.SaveSetting();
                ANT.SocketManager.Instance.Destory(true);
            }
            else
            {
                toggleBleBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("CloseBLE");
                ANT.BLEPlus.Instance.enableBle = true;
                ANT.BLEPlus.Instance.SaveSetting();

                ANT.BLEPlus.Instance.Init();
            }

        });

        // && binds tighter than ||, so the early exit runs when both radios are off, or when none
        // of FEC, power, cadence or speed is linked; a heart-rate device alone does not count.
        nextBtn.onClick.AddListener(() =>
        {
            // 如果没有设备,则直接离开
            if (!BLEBridge.manager.ANTStatus && !ANT.BLEPlus.Instance.BLEStatus
                || BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec) == null
                && BLEBridge.manager.GetDeviceInfoByType(DeviceType.Power) == null
                && BLEBridge.manager.GetDeviceInfoByType(DeviceType.Cadence) == null
                && BLEBridge.manager.GetDeviceInfoByType(DeviceType.Speed) == null)
            {
                BLEBridge.manager.StoreConnectedDevice();
                onClose.Invoke();
                return;
            }

            // The count decides the path below; defaultType is read only when the count is 1, as
            // the source to save.
            var typeAndCount = BLEBridge.manager.GetDefaultDeviceCountAndType(out var defaultType);
            // During a ride with 2 or more sources the choice is forced; with 0 or 1 the screen
            // closes straight away, a single source saved as the default.
            if (null != BikeManager.manager)//比赛场景
            {
                if (typeAndCount == 0)
                {
                    onClose.Invoke();
                    return;
                }
                else if (typeAndCount == 1)
                {
                    setDefaultDevice((int)defaultType);

                    onClose.Invoke();
                    return;
                }
                else
                {
                    forceShowPowerSelect = true;
                }
            }
            else
            {
                if (typeAndCount == 1)
                {
                    setDefaultDevice((int)defaultType);
                    
                    onClose.Invoke();
                    return;
                }
                else if (typeAndCount == 0)
                {
                    onClose.Invoke();
                    return;
                }
            }
            // The first press with two or more sources outside a ride sets the flag and goes
            // straight to onNext if the saved default type still has a device with the saved UUID;
            // otherwise, and on every later press, the default panel opens.
            if (!forceShowPowerSelect)
            {
                forceShowPowerSelect = true;
                var device =
                    BLEBridge.manager.GetDeviceInfoByType((DeviceType)BLEBridge.manager.defaultPowerDevice);
                if (device != null && device.UUID == BLEBridge.manager.defaulPowerDeviceUUID)
                {
                    BLEBridge.manager.StoreConnectedDevice();

                    onNext.Invoke();
                    return;
                }
            }

            mainPanel.SetActive(false);
            defaultPanel.SetActive(true);
            PlayBLEAnim();
            // With a GameUIControl present, buttons for sources that are not linked are hidden;
            // otherwise they stay visible but disabled. Slots 0, 1 and 2 are FEC, power and speed.
            if (null != GameUIControl.instance)//比赛队长
            {
                DeviceStatus _tmpDeviceStatus = null;
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec);
                selectDeviceBtns[0].gameObject.SetActive(_tmpDeviceStatus != null);
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Power);
                selectDeviceBtns[1].gameObject.SetActive(_tmpDeviceStatus != null);
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Speed);
                selectDeviceBtns[2].gameObject.SetActive(_tmpDeviceStatus != null);
            }
            else
            {
                DeviceStatus _tmpDeviceStatus = null;
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec);
                selectDeviceBtns[0].interactable = _tmpDeviceStatus != null;
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Power);
                selectDeviceBtns[1].interactable = _tmpDeviceStatus != null;
                _tmpDeviceStatus = BLEBridge.manager.GetDeviceInfoByType(DeviceType.Speed);
                selectDeviceBtns[2].interactable = _tmpDeviceStatus != null;
            }
        });

        backBtn.onClick.AddListener(() =>
        {
            mainPanel.SetActive(true);
            defaultPanel.SetActive(false);
            PlayBLEAnim();
        });

        // Also invoked from code when a connection succeeds and when an ANT entry is chosen; it
        // empties the list and dictionary, returns to backObj, stops the delayed scan and the scan
        // itself, and lets reconnection resume.
        searchBack.onClick.AddListener(() =>
        {
            for (int i = searchItemParent.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(searchItemParent.transform.GetChild(i).gameObject);
            }
            _ScanDeviceItemDic.Clear();
            backObj.SetActive(true);
            searchPanel.SetActive(false);
            if (scanningCoroutine != null)
            {
                StopCoroutine(scanningCoroutine);
                scanningCoroutine = null;
            }
            BLEBridge.manager.StopScan();
            searchTimer = 0f;
            BLEBridge.manager.pause_re_connect = false;
            PlayBLEAnim();
        });

        for (int i = 0; i < selectDeviceBtns.Length; i++)
        {
            // A copy of the loop index, so each listener keeps its own slot instead of the final
            // value of i.
            int idx = i;
            selectDeviceBtns[i].onClick.AddListener(() =>
            {
                if (null != BikeManager.manager)
                {
                    // In a Competition or RoadChallenge ride, choosing slot 2 (speed) first asks
                    // for confirmation; the cancel callback does nothing, so the panel stays open.
                    if (GameController.manager.CurMatchType == MatchType.Competition || GameController.manager.CurMatchType == MatchType.RoadChallenge)
                    {
                        if (idx == 2)
                        {
                            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_155"), () =>
                                {
                                    setDefaultDevice(idx);
                                    onNext.Invoke();
                                },
                                () =>
                                {
                                },
                                I18N.manager.GetText("BLS_156"),
                                I18N.manager.GetText("BLS_157"));
                            return;
                        }
                    }
                }
                setDefaultDevice(idx);
                onNext.Invoke();
            });
        }
        mainPanel.SetActive(true);

        BLEBridge.manager.OnDiscoverDeviceListener = OnDiscoverDeviceListener;
    }

    /// <summary>
    /// Saves the slot as the default power type and the UUID of the device now linked for it,
    /// stores the linked devices, and sets forceShowPowerSelect. For example, idx 1 saves type 1
    /// and the UUID of the linked power device.
    /// </summary>
    private static void setDefaultDevice(int idx)
    {
        BLEBridge.manager.defaultPowerDevice = idx;
        BLEBridge.manager.defaulPowerDeviceUUID =
            BLEBridge.manager.GetDeviceInfoByType((DeviceType)idx).UUID;
        BLEBridge.manager.StoreConnectedDevice();
        
        forceShowPowerSelect = true;
    }

    Coroutine scanningCoroutine;
    /// <summary>
    /// Yields one frame, then starts a scan for the given type index.
    /// </summary>
    IEnumerator DelayScanning(int idx)
    {
        yield return null;
        BLEBridge.manager.StartScan(idx);
    }

    /// <summary>
    /// The upgrade button shows if any ANT channel has a non-empty newVersion or any BLE device has
    /// NeedToUpgrade set, and is hidden otherwise.
    /// </summary>
    void SetUpgradeBtn()
    {
        bool needUpgrade = false;
        //检查配件需要升级
        if(BLEBridge.deviceMan.devices.Values.ToList().Any(d => d != null && d.GetChannel().newVersion != ""))
        {
            upgradeBtn.gameObject.SetActiveFast(true);
            needUpgrade = true;
        }
        //检查蓝牙设备需要升级
        if (BLEBridge.manager.bleDevs.Any(d => d != null && d.NeedToUpgrade))
        {
            upgradeBtn.gameObject.SetActiveFast(true);
            needUpgrade = true;
        }
        if(!needUpgrade)
        {
            upgradeBtn.gameObject.SetActiveFast(false);
        }
    }

    void Update()
    {
        // Polling runs only while the search panel is visible.
        if (searchPanel.activeSelf)
        {
            // Each pair maps a device type to a device status; UUIDs already in the dictionary are
            // left untouched.
            var devices = BLEBridge.manager.FilterConnectedDevice((DeviceType)currentSearchType);

            foreach (var sd in devices)
            {
                var scanDeviceStatus = sd.Value;
                // Any returned device counts as a result, even one skipped by the check below.
                _NoScanDevices = false;

                var uuid = scanDeviceStatus.UUID;

                // During a power search, devices whose name contains "gemini" are not listed.
                if (scanDeviceStatus.getName().Contains("gemini") && currentSearchType == (int)DeviceType.Power) continue;

                if (!_ScanDeviceItemDic.ContainsKey(uuid))
                {
                    var msg = I18N.manager.GetText("BLS_159");
                    switch (sd.Key)
                    {
                        case DeviceType.Fec:
                            msg += I18N.manager.GetText("BLS_160");
                            break;
                        case DeviceType.Power:
                            msg += I18N.manager.GetText("PowerDevice");
                            break;
                        case DeviceType.Heart:
                            msg += I18N.manager.GetText("HeartRateDevice");
                            break;
                        case DeviceType.Cadence:
                            msg += I18N.manager.GetText("CadenceDevice");
                            break;
                        case DeviceType.Speed:
                            msg += I18N.manager.GetText("BLS_738");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    string name = sd.Value.Name;
                    // Non-ANT devices are shown as brand plus name when the model number gives a
                    // brand, or else by a type-based name; ANT devices always get the type-based
                    // name.
                    if (sd.Value.DeviceMode != DeviceMode.ANT)
                    {
                        var t = BLEBridge.manager.GetBrandByModelNum(sd.Value.Model);
                        if (t != "")
                            name = t + " " + sd.Value.Name;
                        else
                            name = BLEBridge.manager.GetNameByDeviceType(sd.Value.Name, (DeviceType)currentSearchType);
                    }
                    else
                    {
                        name = BLEBridge.manager.GetNameByDeviceType(name, (DeviceType)currentSearchType);
                    }

                    var item = Instantiate(itemPrefab, searchItemParent.transform);
                    item.gameObject.SetActive(true);

                    // Choosing the entry copies the device into the current type's slot and starts
                    // the 20-second watch below.
                    item.SetContent(sd.Value.DeviceMode, name, 0, sd.Value.Model, sd.Value.subModel, () =>
                    {
                        BLEBridge.manager.CopyDeviceTo((DeviceType)currentSearchType, uuid);

                        connectingUUID = uuid;
                        SearchItem.ConnectingItem = item;
                        connectTimer = 0.0f;
                    }, (DeviceType)currentSearchType);

                    _ScanDeviceItemDic[uuid] = item;
                }
            }

            // Until a result arrives the loading prompt stays on, and the no-device prompt appears
            // once searchTimer passes 30; at 60 fps that takes about 1800 frames.
            if (_NoScanDevices)
            {
                searchTimer += Time.deltaTime;

                noDevicePrompt.SetActive(searchTimer > 30f);

                if (!loadingPrompt.activeInHierarchy)
                {
                    loadingPrompt.SetActive(true);
                }
            }
            else
            {
                noDevicePrompt.SetActive(false);
                loadingPrompt.SetActive(false);
            }
        }

        // Connection watch. At 20 seconds the type is unlinked, the watch is cleared and a failure
        // alert is shown.
        if (connectingUUID != "")
        {
            connectTimer += Time.deltaTime;
            if (connectTimer > 20f)
            {
                connectTimer = 0.0f;
                BLEBridge.manager.UnlinkDevice((DeviceType)currentSearchType);
                connectingUUID = "";
                SearchItem.ConnectingItem = null;
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_161"));
            }
            else
            {
                var currentDevice = BLEBridge.manager.GetDeviceStatusByUUID(connectingUUID);
                if (currentDevice != null)
                {
                    // Success needs Connected and an MPAS status other than Connecting; the search
                    // panel then closes through searchBack.
                    if (currentDevice.connectStatus == (int)ConnectStatus.Connected)
                    {
                        if (currentDevice.MPASStatus != (int)BikeConnectStatus.Connecting)
                        {
                            connectingUUID = "";
                            SearchItem.ConnectingItem = null;
                            searchBack.onClick.Invoke();

                            // For search types 0 or 1, a device that also supports CSC or heart
                            // rate is copied into empty cadence and heart slots; slots that are
                            // already linked are left alone.
                            if ((currentSearchType == 0 || currentSearchType == 1) && currentDevice.supportCSC && BLEBridge.manager.GetDeviceInfoByType(DeviceType.Cadence) == null)
                            {
                                BLEBridge.manager.CopyDeviceTo(DeviceType.Cadence, currentDevice.UUID);
                            }
                            if ((currentSearchType == 0 || currentSearchType == 1) && currentDevice.supportHeart && BLEBridge.manager.GetDeviceInfoByType(DeviceType.Heart) == null)
                            {
                                BLEBridge.manager.CopyDeviceTo(DeviceType.Heart, currentDevice.UUID);
                            }
                        }
                    }
                    else if (currentDevice.connectStatus == (int)ConnectStatus.FailConn)
                    {
                        Debug.Log("Here We Go.....");
                        BLEBridge.manager.UnlinkDevice((DeviceType)currentSearchType);
                        connectingUUID = "";
                        SearchItem.ConnectingItem = null;
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_161"));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Replays the animation on every ANT/BLE status widget; called after each panel switch.
    /// </summary>
    void PlayBLEAnim()
    {
        AntbleStatueUIs.ToList().ForEach((v) => { v.PlayAnim(); });
    }

    /// <summary>
    /// Keeps the device and activates this screen, which runs OnEnable.
    /// </summary>
    public void ShowActivePage(DeviceStatus dev)
    {
        activeDevice = dev;
        gameObject.SetActiveFast(true);
    }
    /// <summary>
    /// Fills the activation panel with the current search type, model and name.
    /// </summary>
    public void ShowActivePanel(int model, string deviceName)
    {
        _GoActivePanel.SetContent(currentSearchType, model, deviceName, () =>
        {

        });
    }

    /// <summary>
    /// Ends any search and deletes the result entries; the dictionary is cleared when the next
    /// search opens.
    /// </summary>
    void OnDisable()
    {
        BLEBridge.manager.SearchOperation(false);
        Util.DeleteChildren(searchItemParent.transform);
    }

    /// <summary>
    /// True from OnEnable until any scan result arrives through Update or the discovery callback;
    /// it drives the loading and no-device prompts.
    /// </summary>
    private bool _NoScanDevices;

    public DeviceStatus activeDevice;
    private void OnDiscoverDeviceListener(Dictionary<string, ScanDeviceBean> scanDeviceBeanDic)
    {

        // Discovery events are ignored unless a search is showing.
        if (searchPanel == null || !searchPanel.activeSelf)
            return;
        foreach (var keyValuePair in scanDeviceBeanDic)
        {
            // Any entry counts as a result, even one filtered out below.
            _NoScanDevices = false;
            var mode = keyValuePair.Value.DeviceMode;

            switch (mode)
            {
                case DeviceMode.ANT:
                    var scanDeviceAntBean = keyValuePair.Value.DeviceAntBean;
                    var uuid = keyValuePair.Value.UUID;

                    // An entry whose UUID is already managed is skipped.
                    if (BLEBridge.manager.ContainsDevice(uuid))
                        continue;

                    var nameTemp = scanDeviceAntBean.Name;
                    // SupportDeviceForANT is a numeric string, and int.Parse throws on anything
                    // else; getTrueDeviceType maps it to a type value compared with
                    // currentSearchType.
                    var ndSDTAsIntTemp = int.Parse(scanDeviceAntBean.SupportDeviceForANT);
                    var trueDeviceType = BLEBridge.manager.getTrueDeviceType(ndSDTAsIntTemp);

                    if (!_ScanDeviceItemDic.ContainsKey(uuid))
                    {
                        // Lists the device when its type matches the search; a speed sensor is
                        // also listed in a cadence search.
                        if (trueDeviceType == currentSearchType || (trueDeviceType == (int)DeviceType.Speed && (int)currentSearchType == (int)DeviceType.Cadence))
                        {
                            var name = BLEBridge.manager.GetNameByUUID(uuid, nameTemp, scanDeviceAntBean.DeviceTypeID);

                            var item = Instantiate(itemPrefab, searchItemParent.transform);
                            item.gameObject.SetActive(true);

                            // Choosing the entry connects, starts the watch and closes the search
                            // panel at once, whereas BLE entries close it when Update sees the
                            // connection.
                            item.SetContent(DeviceMode.ANT, name, 0, 0, 0, () =>
                            {
                                BLEBridge.manager.Connect((DeviceType)currentSearchType, keyValuePair.Value);
                                connectingUUID = uuid;
                                SearchItem.ConnectingItem = item;
                                connectTimer = 0f;
                                searchBack.onClick.Invoke();
                            }, (DeviceType)currentSearchType);

                            _ScanDeviceItemDic[uuid] = item;
                        }
                    }
                    else
                    {
                        // An entry already listed only has its name refreshed.
                        var name = BLEBridge.manager.GetNameByUUID(uuid, nameTemp, scanDeviceAntBean.DeviceTypeID);
                        _ScanDeviceItemDic[uuid].ChangeName(name);
                    }

                    break;
                case DeviceMode.BLE:
                    var scanDeviceBleBean = keyValuePair.Value.DeviceBleBean;
                    // A BLE device is listed when it advertises support for the searched type;
                    // speed and cadence searches both use SupportSpeedCadence, and any other type
                    // leaves display false.
                    var display = false;
                    switch (currentSearchType)
                    {
                        case (int)DeviceType.Fec:
                            display = scanDeviceBleBean.SupportFec;
                            break;
                        case (int)DeviceType.Power:
                            display = scanDeviceBleBean.SupportPower;
                            break;
                        case (int)DeviceType.Speed:
                            display = scanDeviceBleBean.SupportSpeedCadence;
                            break;
                        case (int)DeviceType.Heart:
                            display = scanDeviceBleBean.SupportHeart;
                            break;
                        case (int)DeviceType.Cadence:
                            display = scanDeviceBleBean.SupportSpeedCadence;
                            break;
                    }
                    if (display)
                    {
                        var name = BLEBridge.manager.GetBrandByModelNum(scanDeviceBleBean.Model);
                        if (name != "")
                            name = name + " " + scanDeviceBleBean.Name;
                        else
                            name = BLEBridge.manager.GetNameByDeviceType(scanDeviceBleBean.Name, (DeviceType)currentSearchType);

                        if (!_ScanDeviceItemDic.ContainsKey(keyValuePair.Key))
                        {
                            var item = Instantiate(itemPrefab, searchItemParent.transform);
                            item.gameObject.SetActive(true);

                            item.SetContent(DeviceMode.BLE, scanDeviceBleBean.Name, scanDeviceBleBean.Rssi, scanDeviceBleBean.Model, scanDeviceBleBean.SubModel, () =>
                            {
                                BLEBridge.manager.Connect((DeviceType)currentSearchType, keyValuePair.Value);
                                connectingUUID = scanDeviceBleBean.UUID;
                                SearchItem.ConnectingItem = item;
                                connectTimer = 0f;
                            }, (DeviceType)currentSearchType);

                            _ScanDeviceItemDic[keyValuePair.Key] = item;
                        }
                        else
                        {
                            // A repeat sighting only updates the signal strength shown.
                            _ScanDeviceItemDic[keyValuePair.Value.UUID].ChangeRssi(scanDeviceBleBean.Rssi);
                        }

                    }
                    break;
                default:
                    // A mode other than ANT or BLE throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
