/*
 * Drives the activity page. Each enable requests the activity data, parses it into
 * GameController.manager.activityMan, subscribes to the ActivityReducer status once, sets up one
 * date button per challenge day and selects the latest day. Start wires the buttons to reducer
 * alerts: rules 2, reward list 0, record 1 after fetching records, and open box 3 after a draw
 * request. On dirty frames Update redraws the page from the shared model and the reducer status.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class ActivityPageComponent : UIComponent
{
    public ActivityReducer reducer;

    private Color normalBtnColor = Utils.Util.ColorFromString("#434146FF");
    private Color selectedBtnColor = Utils.Util.ColorFromString("#FA3C00FF");

    public Button checkRulesBtn;
    public Button rewardListBtn;
    public Button rewardRecordBtn;
    public Button closeBtn;
    public Text keysText;
    public Text scoreText;
    /// <summary>
    /// Update pairs item i with levels[i] and scores[i], so it needs at least as many levels and
    /// scores as items.
    /// </summary>
    public List<KeyItem> keyItemList;
    public Button openBoxBtn;
    /// <summary>
    /// Index 0 is used when luckStart is false, 1 when it is true.
    /// </summary>
    public Sprite[] openBoxBtnBgs;

    /// <summary>
    /// Each button's object also carries the Text that shows its date and its selection color.
    /// </summary>
    public List<Button> dateBtns;
    public List<ChallengeItem> challengeItems;

    public GameObject alert;

    public KeyMove keyMovePrefab;
    public Transform keyParent;
    public Animator effectAnim;
    

    private void Start()
    {
        if (this.reducer != null)
        {
            this.reducer = GameStatusManager.Inst().GetReducer<ActivityReducer>();
            this.WatchForStatus(this.reducer.GetCurrentStatus());
        }
        
        checkRulesBtn.onClick.AddListener(() =>
        {
            this.reducer.ShowAlert(2);
        });

        rewardListBtn.onClick.AddListener(() =>
        {
            this.reducer.ShowAlert(0);
        });

        rewardRecordBtn.onClick.AddListener(() =>
        {
            // Records are fetched before opening alert 1 so ActivityAlert builds its rows from
            // current data.
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/topic/2018/april/record", GameController.manager.serverToken, (data) =>
            {
                GameController.manager.activityMan.ParseRewardRecord(data);
                this.reducer.ShowAlert(1);
            }, (code) =>
            {
                Debug.Log(code);
            }, null));
        });

        openBoxBtn.onClick.AddListener(() =>
        {
            // With no keys left, only a NoKey prompt is shown and no request is sent.
            if (GameController.manager.activityMan.info.keys <= 0)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NoKey"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
            }
            else
            {
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/topic/2018/april/aword", GameController.manager.serverToken, (data) =>
                {
                    // The local count drops by one to match the spent key; keysText shows it on
                    // the next dirty frame.
                    GameController.manager.activityMan.info.keys--;
                    GameController.manager.activityMan.ParseRewardRecord(data);

                    // Same single-winning-record test that ActivityAlert.OnEnable uses for its
                    // animator.
                    if (GameController.manager.activityMan.recordLists.Count == 1 && GameController.manager.activityMan.recordLists[0].award)
                    {
                        // PlayEffect shows the effect after a zero wait (the next frame) and
                        // HideEffect hides it after one second, so it stays up for about a second.
                        StartCoroutine("PlayEffect");
                        StartCoroutine("HideEffect");
                    }

                    this.reducer.ShowAlert(3);

                }, (code) =>
                {
                    Debug.Log(code);
                }, null));
            }

        });

        closeBtn.onClick.AddListener(() =>
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, 0);
        });

    }

    IEnumerator PlayEffect()
    {
        yield return new WaitForSeconds(0f);
        effectAnim.gameObject.SetActiveFast(true);
    }

    IEnumerator HideEffect()
    {
        yield return new WaitForSeconds(1f);
        effectAnim.gameObject.SetActiveFast(false);
    }

    private void OnEnable()
    {
        Debug.Log(NetworkController.manager.HttpReqUrl + "/topic/2018/april");
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/topic/2018/april", GameController.manager.serverToken, (data) =>
        {
            GameController.manager.activityMan.ParseActivityInfo(data);

            if (reducer == null)
            {
                this.reducer = GameStatusManager.Inst().GetReducer<ActivityReducer>();
                this.WatchForStatus(this.reducer.GetCurrentStatus());
            }

            for (var i = 0; i < dateBtns.Count; i++)
            {
                // OnEnable runs on every enable, so old listeners are removed first; otherwise one
                // click would call SelectDate once per past enable.
                dateBtns[i].onClick.RemoveAllListeners();
                if (i < GameController.manager.activityMan.info.challenges.Count)
                {
                    dateBtns[i].gameObject.SetActive(true);
                    dateBtns[i].GetComponent<Text>().text = GameController.manager.activityMan.info.challenges[i].date;
                    // Copy of i so each listener keeps its own day index instead of sharing the
                    // loop variable.
                    var temp = i;
                    this.dateBtns[i].onClick.AddListener(() =>
                    {
                        this.reducer.SelectDate(temp);
                    });
                }
                else
                {
                    dateBtns[i].gameObject.SetActive(false);
                }
            }

            // 默认为日期最大值的页面
            this.dateBtns[GameController.manager.activityMan.info.challenges.Count - 1].onClick.Invoke();

            this.reducer.Refresh();
        
        }, (code) =>
        {
            Debug.Log(code);
        }, null));
    }

    private void Update()
    {
        if (!isDirty)
        {
            return;
        }

        var localStatus = this.reducer.GetCurrentStatus();

        this.keysText.text = "x" + GameController.manager.activityMan.info.keys.ToString();
        this.scoreText.text = GameController.manager.activityMan.info.score.ToString();

        Debug.Log(GameController.manager.activityMan.info.levels.Count);
        for (var i = 0; i < this.keyItemList.Count; i++)
        {
            // Item i gets its level, its value from scores and a 1-based number: item 0 gets
            // levels[0], 50 and 1.
            this.keyItemList[i].SetContent(GameController.manager.activityMan.info.levels[i], scores[i], i+1);
        }

        openBoxBtn.GetComponent<Image>().sprite = GameController.manager.activityMan.info.luckStart ? openBoxBtnBgs[1] : openBoxBtnBgs[0];
        openBoxBtn.interactable = GameController.manager.activityMan.info.luckStart;

        // -1 means no day is selected; the rows and date colors then keep their last values.
        if(localStatus.selectDateIdx != -1)
        {
            var challengeInfo = GameController.manager.activityMan.info.challenges[localStatus.selectDateIdx];
            for (var i = 0; i < this.challengeItems.Count; i++)
            {
                // Row i shows details[types[i]] and gets i as its destination, which ChallengeItem
                // maps to training, free riding, match and road selection in that order.
                this.challengeItems[i].SetContent(challengeInfo.details[types[i]].desc, challengeInfo.details[types[i]].score, challengeInfo.details[types[i]].state, i);
            }

            for (var i = 0; i < this.dateBtns.Count; i++)
            {
                this.dateBtns[i].GetComponent<Text>().color = i == localStatus.selectDateIdx ? this.selectedBtnColor : this.normalBtnColor;
            }
        }

        this.alert.gameObject.SetActiveFast(localStatus.showAlert);
    }

    private int[] scores = new int[] { 50, 100, 200, 500 };
    /// <summary>
    /// The order fixes which detail each challenge row shows and which page its button opens; the
    /// names must match the keys ActivityMan adds.
    /// </summary>
    private string[] types = new string[] {
        "workout",
        "riding",
        "match",
        "line"
    };

    /// <summary>
    /// Spawns a key animation under keyParent. SetParent with false keeps the prefab's local
    /// values, then the position is set in world space to pos.
    /// </summary>
    public void PlayKeyEffect(Vector3 pos)
    {
        var keyMove = Instantiate(this.keyMovePrefab);
        keyMove.transform.SetParent(keyParent, false);
        keyMove.transform.position = pos;
        keyMove.Play();
    }

}
