/*
 * Shows the details of the road selected in SelectRoadReducer and starts a ride on it. On each
 * enable it takes the selected id, disables Start, hides the content and calls SendRequest.
 * SendRequest either renders straight from realMapStore or first fetches and parses the line from
 * a regular or special endpoint. For lines the user has, __Acquire__File loads the route points
 * from the local cache or downloads and caches them, and it enables Start once points are loaded.
 * Start on special lines first checks an activity endpoint; EnterGame then picks a room, sends the
 * enter request and, on success, resets the training flags and loads scene 4.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using System;
using MessagePack;
using Utils.Cache;
using Utils;
using UnityEngine.Networking;

public class SelectRoadDetailPanel : MonoBehaviour, IShortcutHandler
{
    public GameObject selectRoad;
    public Text titleText;
    public Text descText;
    public Text numPlayerText;
    public Text distanceText;
    public Text slopeText;
    public Text locationText;
    public Text leastTimeText;
    public Text rankText;
    public Text scoreText;
    public Transform[] items;
    public Button linkBtn;
    public Button backBtn;
    public Button startBtn;

    public Image background;
    public GameObject content;

    /// <summary>
    /// Id of the road on display; set in OnEnable and used by every lookup into realMapStore's
    /// allMaps, selfRanks and allRanks.
    /// </summary>
    private string targetId;
    public Button bindBtn;
    public Button detailBtn;
    public Text DetailText;
    /// <summary>
    /// Toggles bindBtn between two roles on special lines. When true, the next click opens
    /// activity_url and relabels the button Refresh. When false, the next click disables the button
    /// and calls SendRequest again. It is reset to true on enable and when each request finishes.
    /// </summary>
    private bool isBinding = true;

    public Button alertStartBtn;

    public WayAlert wayAlert;

    // Use this for initialization
    void Start()
    {
        backBtn.onClick.AddListener(() =>
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoad(false);
            // Hands shortcut keys back to the road list's handler.
            ShortcutKeyCenter.center.currentInterface = selectRoad.GetComponent<IShortcutHandler>();
        });

        startBtn.onClick.AddListener(() =>
        {
            // Special lines need an activity lookup before the room can be entered.
            if (JHRiverManage.Instance.isSpecial(targetId))
            {
                string id = GameStatusManager.Inst().GetReducer<SelectRoadReducer>().GetCurrentStatus().select_road_id;
                // The query uses the road id read again from the reducer, not targetId; the
                // success callback parses the enrolment info and opens wayAlert, from which
                // alertStartBtn enters the game.
                StartCoroutine(SmartHTTP.SmartHTTP.GET(
                    NetworkController.manager.HttpReqUrl + "/api/v2/activity?map=3&type=" + GameController.manager.GetType().ToString() + "&line_id=" + id + "",
                    GameController.manager.serverToken,
                    (data) =>
                    {
                        Debug.Log(data.ToJson());
                        GameController.manager.activityMan.ParseJHEnrollInfo(data);
                        wayAlert.gameObject.SetActive(true);
                    },
                    (code) =>
                    {
                        Debug.LogError(code);
                        // Only a 404 falls through to entering directly; any other failure code
                        // just logs and leaves the user on the panel.
                        if(code == 404)
                        {
                            EnterGame();
                        }
                    },
                    null

                    ));
            }
            else
            {
                EnterGame();
            }
        });
        // alertStartBtn is optional. When it is assigned, its click stores wayAlert's road key on
        // the GameController and in PlayerPrefs under "selectRoadKey" before entering.
        if(alertStartBtn != null)
        {
            alertStartBtn.onClick.AddListener(() =>
            {
                GameController.manager.selectRoadKey = wayAlert.getRoadKey();
                PlayerPrefs.SetString("selectRoadKey", wayAlert.getRoadKey());
                EnterGame();
            });
        }

    }

    void EnterGame()
    {
        // Enter the Room
        MapRoom room = null;
        MapInfo map = null;
        // Special lines need the room whose mapId is 5; if there is none, EnterGame returns
        // without sending any request.
        if (JHRiverManage.Instance.isSpecial(targetId))
        {
            foreach (MapRoom r in GameController.manager.roomMan.rooms)
            {
                if (r.mapId == 5)
                {
                    room = r;
                    map = r.info;
                    break;
                }
            }
            if (room == null)
            {
                return;
            }
        }
        else
        {
            // Regular lines always take the first room in roomMan.rooms.
            room = GameController.manager.roomMan.rooms[0];
            map = room.info;
        }

        // The success callback records the chosen room and switches scenes; the failure callback
        // shows the EnterRoomFailed warning.
        NetworkController.manager.SendEnterRoom(MatchType.FreeRiding, (uint)map.id, 0, true, room.id, () =>
        {
            // Room Selected
            GameController.manager.roomMan.SetSelectedRoom(
                map.id, room.id, room.type, room.rstart, room.distance);

            // Workout, training, FTP-test and class state are cleared so that only real-map
            // training mode is set when scene 4 loads.
            GameController.manager.trainingMan.selectedWorkout = null;
            GameController.manager.inTrainingMode = false;
            GameController.manager.inFTPTestMode = false;
            GameController.manager.trainingClsId = 0;
            // To Real Map Game Scene
            GameController.manager.inRealMapTrainingMode = true;
            // The route is stored in realMapStore before LoadScene, so it is already set when
            // scene 4 starts.
            GameController.manager.realMapStore.SetSelectRoute(this.targetId);
            UnityEngine.SceneManagement.SceneManager.LoadScene(4);
        }, () =>
        {
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("EnterRoomFailed"));
        });
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        isBinding = true;
        if (bindBtn != null)
        {
            bindBtn.interactable = true;
            bindBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BindNow");
        }
        // Start stays disabled until __Acquire__File has loaded points; for lines without isHas,
        // nothing in this class turns it back on.
        startBtn.interactable = false;

        // Send Request
        targetId = GameStatusManager.Inst()
            .GetReducer<SelectRoadReducer>().GetCurrentStatus()
            .select_road_id;

        // The content stays hidden until RenderPage fills it and shows it again.
        content.SetActive(false);

        SendRequest();

        ShortcutKeyCenter.center.currentInterface = this;
    }

    void SendRequest()
    {
        RealMapLine line = GameController.manager.realMapStore.allMaps[targetId];
        // Regular lines that are already initialised skip the network. Special lines are always
        // refetched, which is how the Refresh click picks up a changed is_register.
        if (line.isInit && !JHRiverManage.Instance.isSpecial(line.id))
        {
            if (line.isHas)
            {
                StartCoroutine(__Acquire__File());
            }
            RenderPage();
            return;
        }
        string req_url = NetworkController.manager.HttpReqUrl + "/api/v2/line/" + targetId;
        // Special lines fetch from their own path in special_list instead of /api/v2/line/{id}.
        if(JHRiverManage.Instance.isSpecial(line.id))
        {
            req_url = NetworkController.manager.HttpReqUrl + JHRiverManage.Instance.special_list[line.id];
        }
        StartCoroutine(
            SmartHTTP.SmartHTTP.GET(req_url,
            GameController.manager.serverToken,
            (data) =>
            {
                // Parse to achive Instance
                Debug.Log(LitJson.JsonMapper.ToJson(data));
                GameController.manager.realMapStore.ParseMapLine(data);
                // The line is read again from the store after ParseMapLine instead of reusing the
                // reference fetched before the request.
                line = GameController.manager.realMapStore.allMaps[targetId];

                if (line.isHas)
                {
                    StartCoroutine(__Acquire__File());
                }

                RenderPage();

                // Success and failure both restore bindBtn to an enabled BindNow state, undoing
                // the disable set by a Refresh click.
                isBinding = true;
                if (bindBtn != null)
                {
                    bindBtn.interactable = true;
                    bindBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BindNow");
                }
            },
            // Failure
            (code) =>
            {
                Debug.LogError("Query Roads failed with code; " + code);

                isBinding = true;
                if (bindBtn != null)
                {
                    bindBtn.interactable = true;
                    bindBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BindNow");
                }
            },
            null)
        );
    }

    /// <summary>
    /// Replaces the line's points and keyPoints with lists built from the MessagePack bytes; a
    /// deserialisation error propagates to the caller.
    /// </summary>
    void __init_line_points(byte[] bs, RealMapLine line)
    {
        __LineStruction theStru = MessagePackSerializer.Deserialize<__LineStruction>(bs);
        line.points = new List<MapPoint>(theStru.pathes.Count);
        line.keyPoints = new List<KeyPoint>(theStru.points.Count);
        for (int j = 0; j < theStru.pathes.Count; j++)
        {
            MapPoint p = new MapPoint();
            __Path ph = theStru.pathes[j];

            p.distance = ph.distance;
            p.lat = (float)ph.lat;
            p.lng = (float)ph.lng;
            p.elevation = ph.elevation;
            p.slope = ph.slope;
            // Overwritten on every path point, so totalDistance ends as the last point's distance.
            // For example, points at 0, 500 and 1200 give 1200.
            line.totalDistance = (float)p.distance;
            line.points.Add(p);
        }
        for (int j = 0; j < theStru.points.Count; j++)
        {
            // Only points flagged isKeyPoint become KeyPoints.
            if (!theStru.points[j].isKeyPoint)
            {
                continue;
            }
            KeyPoint kp = new KeyPoint();
            __Point sp = theStru.points[j];
            kp.desc = sp.desc;
            kp.title = sp.title;
            // j counts every raw point, skipped ones included, so rawKeyPointTitles is indexed by
            // raw position. The title in the data is used only when j is out of its range.
            if (j < line.rawKeyPointTitles.Length)
            {
                kp.title = line.rawKeyPointTitles[j];
            }
            kp.type = sp.type;
            kp.index = sp.idx;
            kp.distance = sp.distance;
            kp.lat = (float)sp.lat;
            kp.lng = (float)sp.lng;
            kp.elevation = sp.elevation;
            kp.slope = sp.slope;
            line.keyPoints.Add(kp);
        }
    }

    IEnumerator __Acquire__File()
    {
        RealMapLine line = GameController.manager.realMapStore.allMaps[targetId];
        string hash = line.fileHash;

        // The cache is keyed by line id and fileHash. The callback returns false on any parse
        // exception, so an unreadable entry counts as a miss and triggers a download.
        var readed = Cache.GetRoadFromCache(line.id, line.fileHash, (byte[] c) =>
        {
            try
            {
                __init_line_points(c, line);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        });

        // Start becomes usable at once on a cache hit.
        startBtn.interactable = readed;

        if (!readed)
        {
            using (UnityWebRequest req = UnityWebRequest.Get(line.fileUrl))
            {
                yield return req.Send();

                // A download error only logs, so Start stays disabled.
                if (req.isError)
                {
                    Debug.LogError("ERROR............BABY");
                }
                else
                {
                    var data = req.downloadHandler.data;

                    // Parsing happens before saving: if the bytes fail to parse, the coroutine
                    // stops with the exception and nothing is cached.
                    __init_line_points(data, line);
                    startBtn.interactable = true;

                    Cache.SaveRoadCache(line.id, line.fileHash, data);
                }
            }
        }
    }

    void RenderPage()
    {
        RealMapLine line = GameController.manager.realMapStore.allMaps[targetId];
        // For special lines, the Detail text shows rise_time and its button opens activity_url.
        // Start is shown only when is_register is set, and Bind is shown otherwise.
        if(JHRiverManage.Instance.isSpecial(line.id) )
        {
            bindBtn.interactable = true;
            DetailText.text = I18N.manager.GetText("PlayerUpTime") + ": " + line.rise_time;
            // Listeners are removed before adding because RenderPage runs again after every
            // request and would otherwise stack handlers.
            detailBtn.onClick.RemoveAllListeners();
            detailBtn.onClick.AddListener(() =>
            {
                Application.OpenURL(line.activity_url);
            });
            if (line.is_register)
            {

                startBtn.gameObject.SetActiveFast(true);
                bindBtn.gameObject.SetActiveFast(false);
            }
            else
            {
                startBtn.gameObject.SetActiveFast(false);
                bindBtn.gameObject.SetActiveFast(true);
            }

            // Each bindBtn click alternates between opening activity_url and refreshing through
            // SendRequest, as tracked by isBinding.
            bindBtn.onClick.RemoveAllListeners();
            bindBtn.onClick.AddListener(() =>
            {
                if (isBinding)
                {
                    isBinding = false;
                    Application.OpenURL(line.activity_url);

                    bindBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Refresh");
                }
                else
                {
                    bindBtn.interactable = false;
                    SendRequest();
                }
            });
        }
        else
        {

        }

        titleText.text = line.name;
        // Special lines leave descText as it was.
        if(!JHRiverManage.Instance.isSpecial(line.id))
        {
            descText.text = line.desc;
        }
        numPlayerText.text = line.finishedNum.ToString() + I18N.manager.GetText("FinishRace");
        // The distance is shown in kilometres with one decimal; for example, 12345 becomes "12.3"
        // followed by the sized km tag.
        distanceText.text = (line.totalDistance / 1000f).ToString("0.0") + "<size=16>km</size>";
        slopeText.text = line.avgSlope.ToString("0.0") + "%";
        locationText.text = line.location;

        // leastTime is split into hours and minutes and any seconds are dropped. For example, 5430
        // gives hour 1 and minute (1830 / 60) = 30, shown as "01:30".
        var hour = (int)line.leastTime / 3600;
        var minu = (int)(line.leastTime % 3600) / 60;
        leastTimeText.text = hour.ToString("00") + ":" + minu.ToString("00");

        // Download Image
        try
        {
            EquipResource res = GameController.manager.equipMan.GetResourceByIdDirect(line.backgroundId);
            EquipMan.MakeSureResourceExist(res);
            background.sprite = res.theIcon;
        }
        catch { }

        linkBtn.onClick.RemoveAllListeners();
        linkBtn.onClick.AddListener(() =>
        {
            Application.OpenURL(line.lineUrl);
        });

        RouteRank selfRank = GameController.manager.realMapStore.selfRanks[targetId];
        // A rank of 0 means the user has no result here, so both fields show "--".
        if (selfRank.rank != 0)
        {
            rankText.text = selfRank.rank.ToString();
            scoreText.text = UISceneGameCtrl.SecondToTimeString(selfRank.time);
        }
        else
        {
            rankText.text = "--";
            scoreText.text = "--";
        }

        var ranks = GameController.manager.realMapStore.allRanks[targetId];
        // Each row needs at least three Text children in the order name, time, power-to-weight;
        // rows beyond ranks.Count are hidden.
        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            Text[] texts = item.GetComponentsInChildren<Text>();
            if (i < ranks.Count)
            {
                texts[0].text = ranks[i].username;
                texts[1].text = UISceneGameCtrl.SecondToTimeString(ranks[i].time);
                texts[2].text = ranks[i].NPweight.ToString("0.0") + "W/KG";
                item.gameObject.SetActive(true);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }

        content.SetActive(true);
    }

    #region ShortcutKeyController
    /// <summary>
    /// Esc runs the same listener as the Back button.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        backBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick() { }
    void IShortcutHandler.EnterKeyOnClick()
    {
        RealMapLine line = GameController.manager.realMapStore.allMaps[targetId];
        // Enter runs the same listener as the Start button.
        startBtn.onClick.Invoke();
    }
    void IShortcutHandler.ArrowKeyOnPress(KeyCode key) { }
    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key) { }
    #endregion
}
