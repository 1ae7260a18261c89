/*
 * Drives the distance-based gold reward page. On enable it shows the cached balance and GETs the
 * reward state. FreshData copies that state into the RewardGold object and the user's balance,
 * then FreshPanel redraws the texts, milestone markers and slider and restarts the countdown. The
 * claim button POSTs the current state; on success it stores the returned gold and balance,
 * redraws and clears the reward dot. When the countdown passes the refresh time it repeats the
 * GET.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
using ReduxStyleStatus;
using SmartHTTP;
using Utils;

public class RewardUI : MonoBehaviour
{
    public Text distanceText;
    public Button getRewardBtn;
    public Slider distanceSlider;
    public Button backBtn;
    public Text timeText;
    public Image _1KMPointTrue;
    public Image _1KMPointFalse;
    public Image _5KMPointTrue;
    public Image _5KMPointFalse;
    public Image _50KMPointTrue;
    public Image _50KMPointFalse;

    public Text goldenCurrencyText;

    public Image goldImage;

    public Sprite[] goldSps;

    public Text activityGoldText;
    public Text normalGoldText;
    public Text currentGoldText;

    public GameObject activityGo;
    
    private RewardGold gold;
    private float totalTime;

    /// <summary>
    /// Set when a claim POST starts and cleared in both its callbacks, so clicks while a request is
    /// in flight are ignored.
    /// </summary>
    bool sendingReq = false;
    
    // Use this for initialization
    void Start()
    {
        this.gold = new RewardGold();
        this.backBtn.onClick.AddListener(delegate
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
        });
        this.getRewardBtn.onClick.AddListener(delegate
        {
            if (sendingReq)
                return;
            sendingReq = true;

            // Body is a JSON object with totalDistance, gold, totalGold and receive, taken from
            // the current state.
            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb);
            writer.WriteObjectStart();

            writer.WritePropertyName("totalDistance");
            writer.Write(this.gold.totalDistance);
            writer.WritePropertyName("gold");
            writer.Write(this.gold.gold);
            writer.WritePropertyName("totalGold");
            writer.Write(this.gold.totalGold);
            writer.WritePropertyName("receive");
            writer.Write(this.gold.receive);
                    
            writer.WriteObjectEnd();

            byte[] postData = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            // On success the response's "gold" is the claimed amount and "totalGold" the new
            // balance; both are applied before redrawing.
            this.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/award/gold", GameController.manager.serverToken, postData,
                data =>
                {
                    sendingReq = false;
                    this.gold.UpdateReward((int)data["gold"]);
                    GameController.manager.userInfo.gold = (int) data["totalGold"];
                    this.FreshPanel(this.gold);
                    GameStatusManager.Inst().GetReducer<IndexReducer>().SetDotStatus(DotType.Reward, false);
                }, code =>
                {
                    sendingReq = false;
                    Debug.Log(code.ToString());
                }));
        });
    }

    private void InitFunction()
    {
        // The loading overlay stays up until one of the two callbacks hides it.
        GameController.manager.loadingUI.ShowWithText("");
        this.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/award/gold", GameController.manager.serverToken,
            data =>
            {
                Debug.Log(data.ToJson());
                this.FreshData(data, this.gold);
                this.FreshPanel(this.gold);
                GameController.manager.loadingUI.Hide();
            },
            code =>
            {
                GameController.manager.loadingUI.Hide();
                // A failed load shows a localized warning for 3 seconds.
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_316"), 3f, null);
                Debug.Log(code.ToString());
            }));
    }

    private void InitCurrency()
    {
        this.goldenCurrencyText.text = GameController.manager.userInfo.gold.ToString("0");
    }

    private void OnEnable()
    {
        this.InitCurrency();
        this.InitFunction();
    }

    /// <summary>
    /// Copies every field of the response by explicit cast. UpdateTime treats refreshTime as
    /// seconds and compares it against the server clock in milliseconds.
    /// </summary>
    private void FreshData(JsonData data, RewardGold gold)
    {
        gold.totalDistance = (float)(float)data["totalDistance"];
        gold.gold = (int)data["gold"];
        gold.award = (int)data["award"];
        gold.maxAward = (int)data["maxAward"];
        gold.totalGold = (int)data["totalGold"];
        gold.receive = (bool)data["receive"];
        gold.time = (long)data["refreshTime"];
        // Also overwrites the cached balance, so other views show the server's total.
        GameController.manager.userInfo.gold = gold.totalGold;
    }

    private void FreshPanel(RewardGold gold)
    {
        // Stop-then-start keeps a single countdown loop. The string form is used because
        // StopCoroutine by name only stops coroutines started by name.
        StopCoroutine("UpdateTime");
        StartCoroutine("UpdateTime");
        distanceText.text = gold.totalDistance.ToString("0.0") + Utils.Util.GetUnit("km");
        // Rich text with a larger claimed part: gold 20 and maxAward 100 render "20/" large,
        // followed by "100".
        currentGoldText.text = "<size=50>"+gold.gold + "/</size>" + gold.maxAward;
        normalGoldText.text = I18N.manager.GetText("BLS_788") + gold.award;
        activityGoldText.text = I18N.manager.GetText("BLS_788") + gold.award;
        goldenCurrencyText.text = GameController.manager.userInfo.gold.ToString();
        // Claiming needs an unreceived reward and strictly more than 5 km, so exactly 5.0 km stays
        // disabled.
        getRewardBtn.interactable = !gold.receive && gold.totalDistance > 5;
        getRewardBtn.GetComponentInChildren<Text>().text = gold.receive ? I18N.manager.GetText("BLS_317") : I18N.manager.GetText("BLS_318");
        FreshDistanceFlag(gold.totalDistance);
        bool isAct = GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus().isAwardActivity;
        
        activityGo.gameObject.SetActive(isAct);
        normalGoldText.gameObject.SetActive(!isAct);
        goldImage.sprite = isAct ? goldSps[1] : goldSps[0];
        // Tweens the slider over 1 second toward distance / 50; for example, 25 km targets 0.5.
        DOTween.To(() => distanceSlider.value, x => distanceSlider.value = x, (float) gold.totalDistance / 50, 1);
    }

    IEnumerator UpdateTime()
    {
        while (true)
        {
            // Seconds left until refresh. Example: refreshTime 1000 and server time 940000 ms give
            // (1000000 - 940000) / 1000 = 60.
            totalTime = (this.gold.time * 1000 - NetworkController.manager.GetServerTime(Time.fixedTime)) / 1000f;
            this.timeText.text = Util.SecondToStirngWithFormat(totalTime,"h:m:s");
            // At zero it reloads through InitFunction, whose FreshPanel starts a new countdown,
            // and breaks out of this loop.
            if (totalTime <= 0)
            {
                this.InitFunction();
                break;
            }

            // Uses real time, so the countdown keeps ticking even when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(1);

        }
    }

    private void Update()
    {
        // Re-evaluates the same rule as FreshPanel every frame, so the button follows any later
        // change to receive or distance.
        if (!this.gold.receive && this.gold.totalDistance > 5)
        {
            this.getRewardBtn.interactable = true;
        }
        else
        {
            this.getRewardBtn.interactable = false;
        }
    }

    /// <summary>
    /// Only the "True" markers are toggled, each on a strict threshold. At 1 km none show, at 1.5
    /// km one shows, at 5.5 km two show and at 50.5 km all three show.
    /// </summary>
    private void FreshDistanceFlag(float distance)
    {
        if (distance > 1)
        {
            this._1KMPointTrue.gameObject.SetActive(true);
            if (distance > 5)
            {
                this._5KMPointTrue.gameObject.SetActive(true);
                if (distance > 50)
                {
                    this._50KMPointTrue.gameObject.SetActive(true);
                }
                else
                {
                    this._50KMPointTrue.gameObject.SetActive(false);
                }
            }
            else
            {
                this._50KMPointTrue.gameObject.SetActive(false);
                this._5KMPointTrue.gameObject.SetActive(false);
            }
        }
        else
        {
            this._1KMPointTrue.gameObject.SetActive(false);
            this._5KMPointTrue.gameObject.SetActive(false);
            this._50KMPointTrue.gameObject.SetActive(false);
        }
    }
}
