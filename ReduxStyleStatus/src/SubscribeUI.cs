/*
 * Runs the subscription page. On enable it fetches the subscription list, which rebuilds the item
 * row, then the subscription time, which redraws the nickname, avatar and expiry text. The
 * old-receive button walks the BLE device slots one at a time, asking the subscribe manager to
 * check, verify and activate each distinct qualifying device. It then rescans to decide whether
 * the old-receive item and its red dot are shown. The back button refreshes the index page before
 * hiding this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

public class SubscribeUI : MonoBehaviour
{
    public Button backBtn;

    public Transform itemContent;

    public SubscribeItem subItemPro;

    public Text timeText;

    public Text nameText;

    public Image headImage;

    public GameObject oldReceItem;

    public Button oldReceBtn;

    public Button subInstructBtn;

    private void Start()
    {
        this.backBtn.onClick.AddListener(delegate
        {
            if (IndexPageCtrl.Instance != null)
            {
                IndexPageCtrl.Instance.indexUI.GetEvents(null);
                GameStatusManager.Inst().GetReducer<IndexReducer>().Refresh();
            }
            // Hides the page and clears GameUIControl's flag, if that controller exists.
            base.gameObject.SetActiveFast(false);
            if (GameUIControl.instance != null)
            {
                GameUIControl.instance.showSubscribeUI = false;
            }
        });

        this.oldReceBtn.onClick.AddListener(delegate
        {
            // Runs on GameController, so hiding this page does not stop the activation walk.
            GameController.manager.StartCoroutine(this.StartActiveDevice());
        });

        this.subInstructBtn.onClick.AddListener(delegate
        {
            GameController.manager.noticeAlert.ShowNoticeAlert(I18N.manager.GetText("BLS_994"), I18N.manager.GetText("BLS_995"), "", "",
                    I18N.manager.GetText("OK"), true, null, null, false);
        });
    }

    void OnEnable()
    {
        GameController.manager.StartCoroutine(this.FetchConfigData());
    }

    private IEnumerator FetchConfigData()
    {
        // The list request finishes before the time request starts. The time callback then redraws
        // the header.
        yield return GameController.manager.StartCoroutine(FetchSubscribeData());
        yield return GameController.manager.StartCoroutine(FetchTimeData(delegate
        {
            UpdateSubscribeTime();
        }));
    }

    private IEnumerator StartActiveDevice()
    {
        // Each loop pass waits until a callback sets fetchNext, so devices are handled strictly
        // one after another. Every callback passed to the subscribe manager advances bleIndex.
        bool fetchNext = true;
        int bleIndex = 0;
        Util.NoneParamFunction enterNextLoopFunc = delegate
        {
            fetchNext = true;
            bleIndex++;
        };

        // True when an earlier slot holds a device with the same UUID. For example, if slots 0 and
        // 2 share a UUID, slot 2 is skipped.
        Util.PredicateFunction<int> ifAlreadyChecked = (int idx) =>
        {
            DeviceStatus device = BLEBridge.manager.bleDevs[(int)idx];
            if (device == null)
                return false;
            for (int i = 0; i < idx; i ++)
            {
                if (BLEBridge.manager.bleDevs[i] == null)
                    continue;
                if (BLEBridge.manager.bleDevs[i].UUID == device.UUID)
                    return true;
            }
            return false;
        };

        while (true)
        {
            yield return new WaitUntil(() => fetchNext == true);
            fetchNext = false;

            // After the last slot it runs the rescan and waits for it before ending.
            if (bleIndex >= BLEBridge.manager.bleDevs.Length)
            {
                yield return GameController.manager.StartCoroutine(this.FindAcitveDevice());
                break;
            }

            // Qualifies only non-null, first-seen devices whose MPASStatus is 1. The slot index
            // doubles as the DeviceType.
            if (BLEBridge.manager.bleDevs[bleIndex] != null && !ifAlreadyChecked(bleIndex) && BLEBridge.manager.bleDevs[bleIndex].MPASStatus == 1)
            {
                // Chain: CheckActive, then CheckDeviceStatus, then SendActiveRequest. Any failure
                // callback skips straight to the next slot.
                GameController.manager.StartCoroutine(GameController.manager.subscribeMan.CheckActive(BLEBridge.manager.bleDevs[bleIndex], (DeviceType)bleIndex, delegate
                {
                    GameController.manager.subscribeMan.CheckDeviceStatus(
                        delegate
                        {
                            GameController.manager.subscribeMan.SendActiveRequest(
                                delegate
                                {
                                    enterNextLoopFunc();
                                }, enterNextLoopFunc);

                        }, enterNextLoopFunc);
                }, enterNextLoopFunc));
            }
            else
            {
                enterNextLoopFunc();
            }
        }
    }

    private IEnumerator FindAcitveDevice()
    {
        bool fetchNext = true;
        int bleIndex = 0;

        // OR-accumulates ShouldActive over all checked devices, so one device needing activation
        // is enough.
        bool findActiveDevice = false;

        Util.NoneParamFunction enterNextLoopFunc = delegate
        {
            fetchNext = true;
            bleIndex++;
        };

        while (true)
        {
            yield return new WaitUntil(() => fetchNext == true);
            fetchNext = false;

            if (bleIndex >= BLEBridge.manager.bleDevs.Length)
            {
                // Shows the old-receive item and the subscribe dot when any device needs
                // activation, then resizes the items and redraws the time text.
                this.oldReceItem.SetActiveFast(findActiveDevice);
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetDotStatus(DotType.Subscribe, findActiveDevice);
                UpdateSubscribeItems();
                UpdateSubscribeTime();
                break;
            }

            if (BLEBridge.manager.bleDevs[bleIndex] != null && BLEBridge.manager.bleDevs[bleIndex].MPASStatus == 1)
            {
                GameController.manager.StartCoroutine(GameController.manager.subscribeMan.CheckActive(BLEBridge.manager.bleDevs[bleIndex], (DeviceType)bleIndex, delegate
                {
                    findActiveDevice = findActiveDevice || GameController.manager.subscribeMan.ShouldActive;
                    enterNextLoopFunc();
                }, enterNextLoopFunc));
            }
            else
            {
                enterNextLoopFunc();
            }
        }
    }

    public IEnumerator FetchSubscribeData()
    {
        // The loading overlay is hidden in either callback.
        GameController.manager.loadingUI.ShowWithText("");
        yield return GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/subscribe/list", GameController.manager.serverToken,
            (JsonData data) =>
            {
                GameController.manager.loadingUI.Hide();
                // Parses the list before SetContent reads subInfoList from the manager.
                GameController.manager.subscribeMan.ParseSubData(data);
                this.SetContent();
            },
            (long code) =>
            {
                GameController.manager.loadingUI.Hide();
                Debug.LogError("subscribe data error " + code);
            }, null));
    }

    /// <summary>
    /// succeed runs only after a successful parse; on error it is not called.
    /// </summary>
    public IEnumerator FetchTimeData(Util.NoneParamFunction succeed = null)
    {
        GameController.manager.loadingUI.ShowWithText("");
        yield return GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/subscribe", GameController.manager.serverToken,
            (JsonData data) =>
            {
                GameController.manager.loadingUI.Hide();
                GameController.manager.subscribeMan.ParseTimeData(data);
                if (succeed != null)
                {
                    succeed();
                }
            },
            (long code) =>
            {
                GameController.manager.loadingUI.Hide();
                Debug.LogError("subscribe data error " + code);
            }, null));
    }

    public void UpdateSubscribeTime()
    {
        this.nameText.text = GameController.manager.userInfo.nickname;
        try
        {
            // Any exception while resolving the avatar is swallowed and leaves the head image
            // empty.
            EquipResource headRes = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(headRes);
            this.headImage.sprite = headRes.theIcon;
        }
        catch
        {
            // ignore
            this.headImage.sprite = null;
        }
        // Converts the Unix epoch to local time, then adds subscribeTime seconds; for example,
        // 86400 yields one day after that epoch.
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        DateTime time = dtStart.AddSeconds((double)GameController.manager.subscribeMan.subscribeTime);
        // Outside the subscription display window, or with newUserDistance over 100, it shows an
        // experience countdown or a fixed text. Otherwise it shows the expiry date.
        if (!GameController.manager.subscribeMan.IsDuringSubscribeTimeDisplay() || GameController.manager.subscribeMan.newUserDistance > 100)
        {
            if(GameController.manager.subscribeMan.IsDuringExperienceTime())
            {
                // Remaining time in milliseconds is shopExpiredTime in seconds times 1000 minus
                // server time, then shown as h:m:s.
                long remainMills = GameController.manager.subscribeMan.shopExpiredTime * 1000 - NetworkController.manager.GetServerTime(Time.fixedTime);
                timeText.text = I18N.manager.GetText("ExperienceShopSubscribeTime") + Util.SecondToStirngWithFormat(remainMills / 1000f, "h:m:s") + I18N.manager.GetText("ExperienceShopSubscribeTime2");
            }
            else
            this.timeText.text = I18N.manager.GetText("GKC_874");
        }
        else
        {
            if (GameController.manager.subscribeMan.isNewUser)
            {
                // The date is built from unpadded year, month and day pieces with localized unit
                // words, then placed into the new-user template.
                this.timeText.text = string.Format(I18N.manager.GetText("NewUserTime"), time.Year + I18N.manager.GetText("Year") + time.Month + I18N.manager.GetText("Month") + time.Day + I18N.manager.GetText("DayText"));
            }
            else
            {
                this.timeText.text = string.Format(I18N.manager.GetText("GKC_861"), time.Year + I18N.manager.GetText("Year") + time.Month + I18N.manager.GetText("Month") + time.Day + I18N.manager.GetText("DayText"));
            }
        }
    }

    public void SetContent()
    {
        List<SubscribeInfo> infoList = GameController.manager.subscribeMan.subInfoList;
        // Existing items are reused by index. Each extra info entry instantiates a new item from
        // the prefab.
        SubscribeItem[] exitingItems = this.itemContent.GetComponentsInChildren<SubscribeItem>();

        for (int i = 0; i < infoList.Count; i++)
        {
            SubscribeInfo info = infoList[i];
            if (i < exitingItems.Length)
            {
                exitingItems[i].SetContent(info);
            }
            else
            {
                SubscribeItem item = GameObject.Instantiate<SubscribeItem>(subItemPro, itemContent);
                item.SetContent(info);
            }
        }

        //Destroy remain not used subscribeItems
        Util.DeleteChildren(itemContent, GameController.manager.subscribeMan.subInfoList.Count+1);

        // Reapplies widths so that newly created items match the current layout.
        this.UpdateSubscribeItems();
    }

    void UpdateSubscribeItems()
    {
        // While the old-receive item is active in the hierarchy, items are 280 wide and the row
        // aligns lower-left. Otherwise they are 320 wide and the row aligns upper-center.
        SubscribeItem[] items = this.itemContent.GetComponentsInChildren<SubscribeItem>();
        foreach (SubscribeItem item in items)
        {
            if (this.oldReceItem.activeInHierarchy)
            {
                this.itemContent.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.LowerLeft;
                item.GetComponent<RectTransform>().sizeDelta = new Vector2(280, item.GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                this.itemContent.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.UpperCenter;
                item.GetComponent<RectTransform>().sizeDelta = new Vector2(320, item.GetComponent<RectTransform>().sizeDelta.y);
            }
        }
    }

    public void ShowUI()
    {
        // Activating the page triggers OnEnable, which starts the data fetch.
        this.gameObject.SetActiveFast(true);
    }
}
