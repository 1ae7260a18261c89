/*
 * Runs the nearby-riders panel of the riding HUD. Tab buttons switch between a road-challenge
 * ranking panel and a list of nearby riders, which shows either everyone or only riders who share
 * the player's symbol. Start wires the tabs and picks a default tab from the current match type.
 * UpdateContent sets which tabs are visible, asks for missing user profiles every three seconds,
 * replaces stale position data with a self-only entry, and fills pooled NearByItem rows from
 * BikeManager.manager.nearByDatas. Its profile timer subtracts Time.deltaTime, so the three-second
 * spacing holds only when it runs once per frame.
 */
using System.Collections.Generic;
using Lanvevia.proto;
using UnityEngine;
using UnityEngine.UI;
using Time = UnityEngine.Time;
using Utils;

public class NearByUI : MonoBehaviour
{
    //旧版
    public GameObject nearByBg;
    //道路挑战榜单
    public GameObject roadRankBg;
    //旧版内容
    public Transform nearByContent;
    public NearByItem nearByItemPrefab;
    
    public Button nearByBtn;
    public Button rankBtn;
    //补充信息父物体
    public GameObject normalTopGo;
    public GameObject addiTopGo;
    public Button compRiderBtn;
    /// <summary>
    /// Cached symbol of the local rider; its value only means something once selfSymbolInited is
    /// true.
    /// </summary>
    private uint _selfSymbol;
    
    public RectTransform rectTransform;


    public bool selfSymbolInited;
    /// <summary>
    /// Reads the local rider's symbol from BikeManager the first time the manager exists, and at
    /// that moment also points focusSymbol at it. While BikeManager.manager is null, it returns the
    /// unset backing field and tries again on every read. Callers must therefore check
    /// selfSymbolInited after reading to know the value is real.
    /// </summary>
    public uint selfSymbol
    {
        get
        {
            if (selfSymbolInited)
            {
                return _selfSymbol;
            }
            else
            {
                if (BikeManager.manager != null)
                {
                    _selfSymbol = BikeManager.manager.GetSymbol();
                    focusSymbol = _selfSymbol;
                    selfSymbolInited = true;
                }
                return _selfSymbol;
            }
        }
    }
    /// <summary>
    /// Within this class, only the first successful selfSymbol read writes this field.
    /// </summary>
    public uint focusSymbol;
    /// <summary>
    /// Filter for the row list. The nearby and competitor tab handlers set it and UpdateContent
    /// reads it; the ranking tab leaves it unchanged.
    /// </summary>
    private NearByType type;

    private Animator anim;
    /// <summary>
    /// Each tab handler toggles the two panels and moves the background image and dark text colour
    /// to its own button. The default tab is chosen by invoking a handler, not by setting fields
    /// directly, so the visuals and type stay in step: event and team-workout rides open on the
    /// competitor filter, and every other match type opens on the full list.
    /// </summary>
    private void Start()
    {
        anim = GetComponent<Animator>();
        // The ranking tab hides the nearby list but leaves type and the competitor button's look
        // as they were.
        rankBtn.onClick.AddListener(() =>
        {
            roadRankBg.gameObject.SetActive(true);
            nearByBg.gameObject.SetActive(false);

            rankBtn.GetComponent<Image>().enabled = true;
            rankBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("323232FF");
            nearByBtn.GetComponentInChildren<Text>().color = Color.white;
            nearByBtn.GetComponent<Image>().enabled = false;
        });
        nearByBtn.onClick.AddListener(() =>
        {
            //关闭道路挑战榜单
            roadRankBg.gameObject.SetActive(false);
            nearByBg.gameObject.SetActive(true);
      
            
            rankBtn.GetComponent<Image>().enabled = false;
            nearByBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("323232FF");
            rankBtn.GetComponentInChildren<Text>().color = Color.white;
            compRiderBtn.GetComponentInChildren<Text>().color = Color.white;
            compRiderBtn.GetComponent<Image>().enabled = false;
            nearByBtn.GetComponent<Image>().enabled = true;
            type = NearByType.All;
        });
        // Competitor tab: it shows the same list panel, but UpdateContent then keeps only rows
        // whose symbol equals selfSymbol.
        compRiderBtn.onClick.AddListener(() =>
        {
            
            roadRankBg.gameObject.SetActive(false);
            nearByBg.gameObject.SetActive(true);
            compRiderBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("323232FF");
            compRiderBtn.GetComponent<Image>().enabled = true;
            nearByBtn.GetComponent<Image>().enabled = false;
            nearByBtn.GetComponentInChildren<Text>().color = Color.white;
            
  
            type = NearByType.Certain;
        });
        //加载默认场比赛界面
        if (GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            compRiderBtn.onClick.Invoke();
        }
        else
        {
            nearByBtn.onClick.Invoke();
        }
        
    }

    /// <summary>
    /// Number of entries in the last refresh whose symbol matches the player's, counted in both
    /// filter modes. It is reset at the start of each UpdateContent.
    /// </summary>
    public uint curPlayerCount;
    private float requestProfileTimer;
    /// <summary>
    /// Reused on each profile pass: cleared, then refilled with ids that GameController has no user
    /// record for.
    /// </summary>
    private List<uint> noInfoUIDList = new List<uint>();
    public void UpdateContent()
    {
        // Tab layout per match type: the plain header shows only in free riding, the ranking tab
        // only in road challenges, and the nearby tab only in competition, free riding, road
        // challenge and workout.
        normalTopGo.SetActiveFast(GameController.manager.CurMatchType == MatchType.FreeRiding);
        addiTopGo.SetActiveFast(GameController.manager.CurMatchType != MatchType.FreeRiding);
        
        rankBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.RoadChallenge);
        nearByBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Competition || GameController.manager.CurMatchType == MatchType.FreeRiding || GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.Workout);
        // The nearby tab takes the full 226.8 width when both other tabs are hidden; otherwise it
        // takes 113.4, half of that.
        nearByBtn.GetComponent<RectTransform>().sizeDelta = !rankBtn.gameObject.activeSelf && !compRiderBtn.gameObject.activeSelf ? new Vector2(226.8f, nearByBtn.GetComponent<RectTransform>().sizeDelta.y) : new Vector2(113.4f, nearByBtn.GetComponent<RectTransform>().sizeDelta.y);
        if (GameController.manager.CurMatchType == MatchType.Competition)
        {
            compRiderBtn.gameObject.SetActiveFast(true);
            // Route types other than FreeRide and Basic leave the label text as it was.
            if (GameController.manager.compLegInfo.routeType == RouteType.FreeRide)
            {
                compRiderBtn.gameObject.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_200");
            }
            else if (GameController.manager.compLegInfo.routeType == RouteType.Basic)
            {
                compRiderBtn.gameObject.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_201");
            }
        }
        else
        if (GameController.manager.CurMatchType == MatchType.Match)
        {
            compRiderBtn.gameObject.SetActiveFast(true);
            compRiderBtn.gameObject.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_202");
        }
        else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            compRiderBtn.gameObject.SetActiveFast(true);
            compRiderBtn.gameObject.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_203");
        }
        else
        {
            compRiderBtn.gameObject.SetActiveFast(false);
        }
        int childrenIndex = 0;
        curPlayerCount = 0;
        // When the countdown runs out, a pass sends one batched profile request and resets the
        // timer to 3 seconds. If nearByDatas is null, the timer stays expired and the pass is
        // retried on the next call.
        if (requestProfileTimer > 0)
        {
            requestProfileTimer -= Time.deltaTime;

        }
        else  //每3秒请求一次没有本地数据的用户profile
        {
            if (BikeManager.manager.nearByDatas != null)
            {
                noInfoUIDList.Clear();
                for (int i = 0; i < BikeManager.manager.nearByDatas.positions.Count; i++)
                {
                  
                    uint uid = BikeManager.manager.nearByDatas.positions[i].id;
                    if (!GameController.manager.IsUserExist(uid))
                    {
                        noInfoUIDList.Add(uid);
                    }
                }
                if (noInfoUIDList.Count > 0)
                {
                    NetworkController.manager.RequestUserProfile(noInfoUIDList);
                }
                requestProfileTimer = 3.0f;
            }
        }

        // If the data is missing or older than 5000 by NetManager.GetTime, it is replaced on
        // BikeManager itself with a one-entry message. That entry holds only the local user id and
        // the focused player's power, so in the full-list mode a single row remains.
        if (BikeManager.manager.nearByDatas == null || (NetManager.GetTime() - BikeManager.manager.nearByReceiveTime) > 5000)
        {
            BikeManager.manager.nearByDatas = new MsgUserPositionsMessage();
            
            MsgUserPositionMessage positionDatas = new MsgUserPositionMessage();

            positionDatas.id = GameController.manager.userInfo.id;
            positionDatas.power = (uint)BikeManager.manager.GetFocusPlayer().Power;
            BikeManager.manager.nearByDatas.positions.Add(positionDatas);
        }
      
        // Rows are reused by position: row n shows the n-th accepted entry, and new rows are
        // created only when the list grows past the current children. SetParent with false keeps
        // the prefab's local layout instead of its world position.
        NearByItem[] items = nearByContent.GetComponentsInChildren<NearByItem>();
        // Example: five entries, two of which share the player's symbol, give five rows in All
        // mode and two in Certain mode. curPlayerCount ends at 2 in both modes.
        for (int i = 0; i < BikeManager.manager.nearByDatas.positions.Count; i++)
        {
            //ShowAll时，添加所有距离范围内玩家信息
            if (type == NearByType.All)
            {
                if (childrenIndex < items.Length)
                {
                    items[childrenIndex].SetContent(BikeManager.manager.nearByDatas.positions[i],type);
                }
                else
                {
                    NearByItem newItem = Instantiate(nearByItemPrefab);
                    newItem.SetContent(BikeManager.manager.nearByDatas.positions[i],type);
                    newItem.transform.SetParent(nearByContent, false);
                }

                childrenIndex++;
            }
            //Certain时，只显示同赛事的骑手
            else if (type == NearByType.Certain)
            {
                // Reading selfSymbol first triggers lazy initialisation, so
                // selfSymbolInited is tested after the getter has run.
                if (BikeManager.manager.nearByDatas.positions[i].symbol == selfSymbol && selfSymbolInited)
                {
                    if (childrenIndex < items.Length)
                    {
                        items[childrenIndex].SetContent(BikeManager.manager.nearByDatas.positions[i], type);
                    }
                    else
                    {
                        NearByItem newItem = Instantiate(nearByItemPrefab);
                        newItem.SetContent(BikeManager.manager.nearByDatas.positions[i], type);
                        newItem.transform.SetParent(nearByContent, false);
                    }

                    childrenIndex++;
                }
            }

            if (BikeManager.manager.nearByDatas.positions[i].symbol == selfSymbol && selfSymbolInited)
            {
                curPlayerCount++;
            }
        }
        // childrenIndex is the number of rows filled in this pass and is handed to DeleteChildren
        // as the count in use.
        Util.DeleteChildren(nearByContent, childrenIndex);
       
    }

    /// <summary>
    /// Sets the animator's "enter" parameter to -1 for the right side and 1 for the left. anim is
    /// fetched in Start, so this must not be called before Start has run.
    /// </summary>
    public void SwitchRightAndLeftPosition(bool toRight)
    {
       
        anim.SetInteger("enter", toRight ? -1 : 1);
    }
}
