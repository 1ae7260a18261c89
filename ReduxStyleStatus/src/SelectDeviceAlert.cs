/*
 * Scans for ANT devices of the kind in targetProvide and lists matching ones as DeviceItem rows.
 * ShowDialog starts a worker thread that holds the device mutex, pauses BLE updates, releases all
 * devices and keeps a search running while refreshing rows once a second. A row choice arrives
 * through SetCandi, and HideDialog confirms or cancels it and stops the thread. On stopping, the
 * thread runs ReleaseDevice, which connects the confirmed device and then all devices. The
 * thread's last step, back on the main thread, resumes updates and closes the dialog or hands over
 * to the speed level chooser.
 */
using System.Collections.Generic;
using System.Threading;
using SYVOVIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityThreading;

public class SelectDeviceAlert : MonoBehaviour
{
    /// <summary>
    /// Chooses the icon and label in ShowDialog, which device types UpdateItems lists, and the
    /// provider later passed to ConnectDevice.
    /// </summary>
    public ProvideStatus targetProvide = ProvideStatus.ProvideFEC;

    public ANTChannel curChannel;
    private DeviceItem[] deviceItemArr;

    private ANTSearch searcher;

    /// <summary>
    /// True only after searcher.transfer() succeeded. While it is false, the scan loop builds a new
    /// ANTSearch on each outer pass, and ReleaseDevice releases the searcher only when it is true.
    /// </summary>
    private bool needRelease = false;

    public DeviceItem itemPrefab;
    public Transform layout;
    public GameObject searchCanvas;
    public Text searchText;
    public GameObject multipleSearchPrompt;
    public Text deviceText;
    public Image[] deviceImageArr;

    public SearchType[] searchTypes;

    public SelectSpeedLevelAlert stationChooser;

    public DeviceController deviceControl;

    private ushort deviceNum;
    private byte transmitType;
    private SearchType candiSearch;
    /// <summary>
    /// Latest row choice from SetCandi; HideDialog copies it into the Confirm fields, which nothing
    /// else writes.
    /// </summary>
    private bool isCandiIn = false;

    public CanvasGroup cg;

    public void SetCandi(ushort u, byte b, SearchType t)
    {
        deviceNum = u;
        transmitType = b;
        candiSearch = t;
        isCandiIn = true;
    }

    public void ClearCandi()
    {
        isCandiIn = false;
    }

    void Start()
    {

    }

    UnityThreading.ActionThread searchThread;

    /// <summary>
    /// True from a confirmed HideDialog until the thread's final step; it keeps the searching panel
    /// hidden in Update.
    /// </summary>
    bool isConnecting = false;

    /// <summary>
    /// Seconds counted in Update only while there are no rows and no connection is pending. Only
    /// ShowDialog and HideDialog reset it, so separate empty spells add up.
    /// </summary>
    float connectionTimer = 0;

    ushort deviceNumConfirm;
    byte transmitTypeConfirm;
    SearchType candiSearchConfirm;
    ProvideStatus targetPoviderConfirm;
    /// <summary>
    /// Set by a confirming HideDialog; ReleaseDevice and the thread's final step read it to connect
    /// the device and close the dialog.
    /// </summary>
    bool hasCandidate = false;

    public void ShowDialog()
    {
        connectionTimer = 0;
        cg.alpha = 1;
        cg.blocksRaycasts = true;
        cg.interactable = true;

        // All icons are hidden, then one is shown: FEC 0, power 1, speed 2, heart 3, cadence 4.
        // Any other value leaves none shown and deviceText unchanged.
        for (int i = 0; i < deviceImageArr.Length; i++)
            deviceImageArr[i].gameObject.SetActive(false);

        switch (targetProvide)
        {
            case ProvideStatus.ProvideFEC:
                Debug.Log("ProvideFEC");
                deviceImageArr[0].gameObject.SetActive(true);
                deviceText.text = I18N.manager.GetText("FECEquipment");
                break;

            case ProvideStatus.ProvidePower:
                Debug.Log("ProvidePower");
                deviceImageArr[1].gameObject.SetActive(true);
                deviceText.text = I18N.manager.GetText("PowerDevice");
                break;

            case ProvideStatus.ProvideSpeed:
                Debug.Log("ProvideSpeed");
                deviceImageArr[2].gameObject.SetActive(true);
                deviceText.text = I18N.manager.GetText("SpeedSensor");
                break;

            case ProvideStatus.ProvideHeart:
                deviceImageArr[3].gameObject.SetActive(true);
                deviceText.text = I18N.manager.GetText("HeartRateDevice");
                break;

            case ProvideStatus.ProvideCadence:
                deviceImageArr[4].gameObject.SetActive(true);
                deviceText.text = I18N.manager.GetText("CadenceDevice");
                break;
        }
        searchThread = UnityThreadHelper.CreateThread((thread) => //异步扫描
        {
            try
            {
                // Held for the thread's whole life and released in finally, whichever way the
                // thread ends.
                BLEBridge.deviceMan.AcquireDeviceOpMutex();
                if (ThreadBase.CurrentThread.ShouldStop)
                {
                    ReleaseDevice();
                    return;
                }
                // Waited on, so the pause flag is set on the main thread before ReleaseAll runs.
                Task dispatcherTask = UnityThreadHelper.Dispatcher.Dispatch(() => //将设备更新过程挂起？
                {
                    BLEBridge.pauseUpdadeDevice = true;
                });
                dispatcherTask.Wait();
                // Every device is released before scanning; ConnectAll in ReleaseDevice brings
                // them back at the end.
                BLEBridge.deviceMan.ReleaseAll();
                // The scan runs until the thread is told to stop. Every exit path calls
                // ReleaseDevice, which reconnects either the chosen device or everything; an error
                // does too.
                while (true)
                {
                    if (ThreadBase.CurrentThread.ShouldStop)
                    {
                        ReleaseDevice();
                        return;
                    }
                    if (!needRelease)
                    {

                        searcher = new ANTSearch(0);

                        bool isSucc = searcher.transfer();

                        needRelease = isSucc;
                    }

                    // Five one-second passes, each checking for a stop and refreshing rows, so a
                    // stop is noticed within about a second. After five seconds the outer loop
                    // tries transfer again if it had failed.
                    int loopTimer = 0;

                    while (loopTimer < 5000)
                    {
                        if (ThreadBase.CurrentThread.ShouldStop)
                        {
                            ReleaseDevice();
                            return;
                        }
                        Task dispatcherTask1 = UnityThreadHelper.Dispatcher.Dispatch(() =>
                        {
                            UpdateItems();
                        });
                        // Waiting means at most one refresh is pending at a time.
                        dispatcherTask1.Wait();
                        
                        loopTimer += 1000;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any error is logged and still releases the search and reconnects devices.
                Debug.LogError("ACQ ERROR");
                Debug.LogError(e);
                ReleaseDevice();
            }
            finally
            {
                BLEBridge.deviceMan.ReleaseDeviceOpMutex();
                // Not waited on: the thread ends, and this block runs later on the main thread.
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    // Cleared only if no newer search thread has replaced this one.
                    if (searchThread == thread)
                    {
                        searchThread = null;
                    }
                    BLEBridge.pauseUpdadeDevice = false;

                    // A confirmed speed sensor with no power channel opens the speed level
                    // chooser. Cadence does the same only when the confirmed device was found as
                    // SpeedCadence. Otherwise a confirmed connection hides deviceControl and shows
                    // its device button background.
                    if (targetProvide == ProvideStatus.ProvideSpeed && hasCandidate && BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower) == null)
                    {
                        
                        stationChooser.status = targetProvide;
                        stationChooser.gameObject.SetActive(true);
                    }
                    else if(targetProvide == ProvideStatus.ProvideCadence && hasCandidate && BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower) == null && candiSearchConfirm == SearchType.SpeedCadence)
                    {
                        stationChooser.status = targetProvide;
                        stationChooser.gameObject.SetActive(true);
                    }
                    else if (hasCandidate && isConnecting)
                    {
                        deviceControl.gameObject.SetActive(false);
                        deviceControl.settingDevice.deviceBtnBG.SetActiveFast(true);
                    }

                    // After a confirmed choice the dialog stays visible until here; a cancel
                    // already hid it in HideDialog.
                    if (hasCandidate)
                    {
                        GameController.manager.loadingUI.Hide();
                        isConnecting = false;
                        cg.alpha = 0;
                        cg.blocksRaycasts = false;
                        cg.interactable = false;
                    }
                });
            }
        });
    }

    /// <summary>
    /// Refills the existing row at currentChild with the device under key and points it back at
    /// this dialog.
    /// </summary>
    void setItemsWithSearcher(DeviceItem[] items, ANTSearch searcher, int currentChild, string key)
    {
        items[currentChild].chooserDia = this;
        items[currentChild].SetItem((SearchType)searcher.devices[key].deviceTypeID, searcher.devices[key]);//根据不同的设备 进行修改item
    }

    void addItemsWithSearcher(ANTSearch searcher, string key)
    {
        DeviceItem item = Instantiate(itemPrefab);
        item.chooserDia = this;
        // Passing false keeps the row's local layout values instead of its world position.
        item.transform.SetParent(layout, false);
        item.SetItem((SearchType)searcher.devices[key].deviceTypeID, searcher.devices[key]);
    }

    /// <summary>
    /// Refills existing rows in order for matching devices, creates rows once those run out, and
    /// destroys the leftovers. With 3 rows and 2 matches, rows 0 and 1 are refilled and row 2
    /// destroyed. With 1 row and 3 matches, row 0 is refilled and two rows are created.
    /// </summary>
    void UpdateItems()
    {
        if (searcher == null)
        {
            return;
        }

        // The keys are copied, so the loop works on a snapshot of the device table.
        List<string> keyList = new List<string>(searcher.devices.Keys);

        DeviceItem[] items = layout.GetComponentsInChildren<DeviceItem>();
        int itemLength = items.Length;
        int currentChild = 0;

        for (int i = 0; i < keyList.Count; i++)
        {
            string key = keyList[i];

            switch (targetProvide)
            {
                // Cadence accepts cadence, power and speed-power candidates, and speed accepts
                // speed and speed-power. Every other target accepts only its own type.
                case ProvideStatus.ProvideCadence:
                    {

                        if (searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.CadenceCandidate || searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.PowerCandidate || searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.SpeedPowerCandidate)
                        {
                            if (currentChild < itemLength)
                            {
                                setItemsWithSearcher(items, searcher, currentChild, key);
                                currentChild += 1;
                            }
                            else
                            {
                                addItemsWithSearcher(searcher, key);
                            }
                        }
                        break;
                    }
                case ProvideStatus.ProvideSpeed:
                    {
                        if (searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.SpeedCandidate || searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.SpeedPowerCandidate)
                        {
                            if (currentChild < itemLength)
                            {
                                setItemsWithSearcher(items, searcher, currentChild, key);
                                currentChild += 1;
                            }
                            else
                            {
                                addItemsWithSearcher(searcher, key);
                            }
                        }
                        break;
                    }
                case ProvideStatus.ProvidePower:
                    {
                        if (searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.PowerCandidate)
                        {
                            if (currentChild < itemLength)
                            {
                                setItemsWithSearcher(items, searcher, currentChild, key);
                                currentChild += 1;
                            }
                            else
                            {
                                addItemsWithSearcher(searcher, key);
                            }
                        }
                        break;
                    }
                case ProvideStatus.ProvideFEC:
                    {
                        if (searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.FECCandidate)
                        {
                            if (currentChild < itemLength)
                            {
                                setItemsWithSearcher(items, searcher, currentChild, key);
                                currentChild += 1;
                            }
                            else
                            {
                                addItemsWithSearcher(searcher, key);
                            }
                        }
                        break;
                    }
                case ProvideStatus.ProvideHeart:
                    {
                        if (searcher.devices[key].deviceTypeID == (int)ANTSearchTypes.HeartRateCandidate)
                        {
                            if (currentChild < itemLength)
                            {
                                setItemsWithSearcher(items, searcher, currentChild, key);
                                currentChild += 1;
                            }
                            else
                            {
                                addItemsWithSearcher(searcher, key);
                            }
                        }
                        break;
                    }
            }
        }
        // Rows not refilled above are destroyed. When new rows were created, currentChild already
        // equals itemLength and nothing is removed.
        for (; currentChild < itemLength; currentChild++)
        {
            Destroy(items[currentChild].gameObject);
        }
        deviceItemArr = layout.GetComponentsInChildren<DeviceItem>();
    }

    void Update()
    {
        DeviceItem[] items = layout.GetComponentsInChildren<DeviceItem>();
        int itemLength = items.Length;
        // The searching panel shows only when there are no rows and no pending connection, and
        // only then does the timer advance.
        if (itemLength == 0 && !isConnecting)
        {
            searchCanvas.gameObject.SetActiveFast(true);
            connectionTimer += Time.deltaTime;
        }
        else
        {
            searchCanvas.gameObject.SetActiveFast(false);
        }

        if (itemLength > 1)
        {
            multipleSearchPrompt.SetActiveFast(true);
        }
        else
        {
            multipleSearchPrompt.SetActiveFast(false);
        }

        // After 15 accumulated seconds the text changes to the no-result message.
        if (connectionTimer > 15)
        {
            searchText.text = I18N.manager.GetText("ANTSearchNoResult");
        }
        else
        {
            searchText.text = I18N.manager.GetText("DeviceSearching");
        }
    }

    /// <summary>
    /// Runs on the search thread. The searcher is released only if its transfer succeeded, and a
    /// confirmed candidate is connected before ConnectAll restores every device.
    /// </summary>
    void ReleaseDevice()
    {
        if (needRelease)
        {
            searcher.release();
            needRelease = false;
            searcher = null;
        }
        if (hasCandidate)
            GameController.manager.ConnectDevice(deviceNumConfirm, transmitTypeConfirm, candiSearchConfirm, targetPoviderConfirm);
        BLEBridge.deviceMan.ConnectAll();
    }

    public void HideDialog(bool isCanceled = false)
    {
        connectionTimer = 0;
        // A confirmed choice keeps the dialog up behind the loading screen until the thread
        // finishes. A cancel, or no choice, hides the dialog and deviceControl at once.
        if (isCandiIn && !isCanceled)
        {
            hasCandidate = true;
            isConnecting = true;
            deviceNumConfirm = deviceNum;
            transmitTypeConfirm = transmitType;
            candiSearchConfirm = candiSearch;
            targetPoviderConfirm = targetProvide;

            GameController.manager.loadingUI.ShowWithText("");
        }
        else
        {
            hasCandidate = false;
            cg.alpha = 0;
            cg.blocksRaycasts = false;
            cg.interactable = false;
            isConnecting = false;
            deviceControl.gameObject.SetActive(false);
        }
        // The candidate is cleared either way, so the next ShowDialog needs a fresh choice.
        ClearCandi();

        DeviceItem[] items = layout.GetComponentsInChildren<DeviceItem>();
        int itemLength = items.Length;
        int i;
        print("itemLenth : " + items.Length);
        for (i = 0; i < itemLength; i++)
        {
            Destroy(items[i].gameObject);
        }
        if (searchThread != null)
        {
            Debug.Log("CLOSE CHOOSE WIN");
            // The thread checks ShouldStop about once a second and then calls ReleaseDevice, which
            // connects the confirmed device.
            searchThread.Exit();
        }
    }

    void OnDestroy()
    {
        if (searchThread != null)
        {
            searchThread.AbortWaitForSeconds(0.001f);
        }
    }
}
