/*
 * Runs the competition screen, with a challenge tab and a basic (compilation) tab. Each Fetch
 * method shows the loading overlay, GETs an endpoint with the server token, has compMan parse the
 * JSON and then calls its callback. On failure it logs the code, hides the overlay and, except for
 * riding info, shows a warning, and the callback is not called. The Show methods rebuild a tab's
 * item list from compMan's dictionaries. OnEnable either returns to a stored anchor or opens the
 * challenge tab, and items reach back through the static Instance.
 */
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;


public class CompetitionBasicUI : MonoBehaviour
{
    public Button backBtn;
    public Button competitionBtn;
    public Button basicBtn;
    public BasicPanel basicPanel;
    public GameObject competitionPanel;
    public IntroducePanel introducePanel;
    public ComBasicDetail detailPanel;
    public RegistPanel registPanel;
    public RankPanel rankPanel;

    public GameObject noticePanelObj;
    public GameObject disclaimerObj;
    public Button noticeCloseBtn;
    public Button disclaimerCloseBtn;

    public Text titleName;

    /// <summary>
    /// Set true only inside the success callbacks started by OnEnable.
    /// </summary>
    private bool isInit;

    [Header("Item")]
    public CompetitionItem compItem;
    public Transform compItemParent;
    public BasicItem basicItem;
    public Transform basicParent;
    /// <summary>
    /// Assigned in Awake; CompetitionItem uses it to fetch legs and open the detail and introduce
    /// panels.
    /// </summary>
    public static CompetitionBasicUI Instance;

    /// <summary>
    /// Keeps the first instance; any later copy destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (Instance != this)
            {
                Destroy(gameObject);
            }
        }
    }

    void Start()
    {
        noticeCloseBtn.onClick.AddListener(delegate ()
        {
            noticePanelObj.SetActive(false);
        });
        disclaimerCloseBtn.onClick.AddListener(delegate ()
        {
            disclaimerObj.SetActive(false);
        });
        backBtn.onClick.AddListener(delegate ()
        {
            // Clears the selected competition ids, the leg info, the cached competitions and the
            // return anchor, and shows the Index page.
            GameController.manager.compeCid = "";
            GameController.manager.ReloadCid = "";
            GameController.manager.compLegInfo = null;
            GameController.manager.compMan.compInfoDic.Clear();
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
            GameController.manager.backAnchorInfo = null;
        });
        // Each tab click fetches fresh data and switches tabs only when the request succeeds.
        competitionBtn.onClick.AddListener(delegate ()
        {
            FetchCompetionInfo(() =>
            {
                ShowCompetition();
            });
        });
        basicBtn.onClick.AddListener(delegate ()
        {
            FetchBasicInfo(() =>
            {
                ShowBasic();
            });
        });

    }


    /// <summary>
    /// The chosen tab button gets the highlight colors and the other the idle colors, and
    /// compMan.curType is set to match.
    /// </summary>
    void ShowBaseUI(bool isComp)
    {
        if (isComp)
        {
            basicPanel.gameObject.SetActive(false);
            competitionPanel.gameObject.SetActive(true);
            competitionBtn.GetComponent<Image>().color = Util.ColorFromString("#FFD836FF");
            competitionBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#222222FF");
            basicBtn.GetComponent<Image>().color = Util.ColorFromString("#374056FF");
            basicBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#E4E6F5FF");
            GameController.manager.compMan.curType = CompetitionType.Challenge;
        }
        else
        {
            basicPanel.gameObject.SetActive(true);
            competitionPanel.gameObject.SetActive(false);
            competitionBtn.GetComponent<Image>().color = Util.ColorFromString("#374056FF");
            competitionBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#E4E6F5FF");
            basicBtn.GetComponent<Image>().color = Util.ColorFromString("#FFD836FF");
            basicBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#222222FF");
            GameController.manager.compMan.curType = CompetitionType.Basic;
        }
    }

    private void OnEnable()
    {
        // With an anchor, the list it names is reopened and its matching item is clicked; without
        // one the challenge tab loads from empty lists.
        BackAnchorInfo info = GameController.manager.backAnchorInfo;
        if (info != null)
        {
            // An id of "0" picks the challenge list, and that same "0" is then the cid to match;
            // any other id is used as a basic competition cid.
            if (info.GetId() == (0).ToString())
            {
                FetchCompetionInfo(() =>
                {
                    var go = ShowCompetition(info.GetId());
                    if (go != null)
                    {
                        go.Click();
                    }
                    isInit = true;
                });
            }
            else
            {
                FetchBasicInfo(() =>
                {
                    var go = ShowBasic(info.GetId());
                    if (go != null)
                    {
                        go.Click();
                    }
                    isInit = true;
                });
            }
        }
        else
        {
            ShowBaseUI(true);
            Util.DeleteChildren(compItemParent);
            Util.DeleteChildren(basicParent);
            FetchCompetionInfo(() =>
            {
                ShowCompetition();
                isInit = true;
            });
        }
    }

    public void FetchCompetionInfo(Util.NoneParamFunction suc)
    {
        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(
        NetworkController.manager.HttpReqUrl +
        "/api/v2/match/challenge", GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseCompetionInfo(d);
            GameController.manager.loadingUI.Hide();
            suc();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    void FetchBasicInfo(Util.NoneParamFunction suc)
    {
        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(
        NetworkController.manager.HttpReqUrl + "/api/v2/match/compilation", GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseBasicInfo(d);
            suc();
            GameController.manager.loadingUI.Hide();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    public void FetchBasicLegsInfo(string cid, Util.NoneParamFunction suc)
    {
        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl +
        "/api/v2/match/compilation/" + cid, GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseBasicLegs(cid, d);
            suc();
            GameController.manager.loadingUI.Hide();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    public void FetchCompLegInfo(string lid,string cid,Util.NoneParamFunction suc, RouteType type)
    {

        // Reuses leg data already fetched, with no request and no overlay; GetLegInfo must return
        // an entry for this cid, lid and type.
        if (GameController.manager.compMan.GetLegInfo(cid,lid,type).fetchData)
        {
            suc();
            return;
        }

        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl +
        "/api/v2/match/leg/" + lid, GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseLegsInfo(d, cid, lid, type);
            suc();
            GameController.manager.loadingUI.Hide();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    /// <summary>
    /// Shows no overlay, though failure hides it. focus is appended straight after lid, so the
    /// caller supplies any separator; the default adds nothing.
    /// </summary>
    public void FetchCompLegRankInfo(string cid,string lid, Util.NoneParamFunction suc, RouteType type, string focus="")
    {
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl +
        "/api/v2/match/leg/rank/" + lid + focus, GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseLegRankInfo(cid, lid, d, type);
            suc();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    public void FetchLegsInfo(string cid, Util.NoneParamFunction suc)
    {
        // Legs already parsed are not fetched again; GetCompInfo(cid) must return an entry.
        if (GameController.manager.compMan.GetCompInfo(cid).legInfos.Count != 0)
        {
            suc();
            return;
        }

        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(
        NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/" + cid, GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseCompetionLegs(cid, d);
            GameController.manager.loadingUI.Hide();
            suc();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();

        }
        ));
    }

    public void FetchCompRankInfo(string cid, Util.NoneParamFunction suc)
    {
        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl+ "/api/v2/match/challenge"
            + "/rank/" + cid,
        GameController.manager.serverToken,
        (JsonData d) =>
        {
            GameController.manager.compMan.ParseCompeRankInfo(cid, d);
            suc();
            GameController.manager.loadingUI.Hide();
        },
        (long code) =>
        {
            Debug.LogError(code);
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    public void FetchCompRidingInfo(BasicLegInfo info,Util.NoneParamFunction suc)
    {
        GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + 
            "/api/v2/match/leg" + "/riding/" + info.lid,GameController.manager.serverToken,
        (JsonData data) =>
        {
            GameController.manager.compMan.ParseCompeRidingInfo(info,data);
            suc();
            GameController.manager.loadingUI.Hide();
        },
        (long code) =>
        {
            // Failure here shows no warning; it logs the code and makes the detail panel's start
            // button interactable again.
            Debug.Log(code);
            detailPanel.startBtn.interactable = true;
            GameController.manager.loadingUI.Hide();
        }
        ));
    }

    /// <summary>
    /// Rebuilds the challenge list from compInfoDic and returns the item with a matching cid or
    /// null; with the default empty cid, only a competition whose cid is empty matches.
    /// </summary>
    private CompetitionItem ShowCompetition(string cid="")
    {
        Util.DeleteChildren(compItemParent);
        ShowBaseUI(true);
        CompetitionItem fItem = null;
        foreach (var info in GameController.manager.compMan.compInfoDic.Values)
        {
            CompetitionItem item = Instantiate(compItem);
            item.transform.SetParent(compItemParent, false);
            // SetContent may deactivate the item, so the returned item can be hidden.
            item.SetContent(info.cid);
            if (info.cid == cid)
            {
                fItem = item;
            }
        }

        // Needs a ScrollCtrl on this GameObject; only the challenge list resets its scroll.
        GetComponent<ScrollCtrl>().ResetScrollView();
        return fItem;
    }

    /// <summary>
    /// Works like ShowCompetition over basicInfoDic, passing each item the whole info.
    /// </summary>
    private BasicItem ShowBasic(string cid = "")
    {
        Util.DeleteChildren(basicParent);
        ShowBaseUI(false);
        BasicItem fItem = null;
        foreach (var info in GameController.manager.compMan.basicInfoDic.Values)
        {
            BasicItem item =  Instantiate(basicItem);
            item.transform.SetParent(basicParent, false);
            item.SetContent(info);
            if (info.cid == cid)
            {
                fItem = item;
            }
        }
        return fItem;
    }
}
