/*
 * Drives a match-setup panel where the player picks elimination or chase mode, starts or cancels
 * matchmaking over the network, and watches an elapsed-time counter while matching. Start reads
 * the CircleReducer once and wires the buttons. Update polls the reducer status every frame and
 * restyles the buttons when the status's showMatchTimePanel flag disagrees with the timer panel's
 * visibility. The chosen mode is kept in type and sent with every start or cancel request,
 * together with whether the room type is Rank.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class RankMatchComponent : UIComponent, IShortcutHandler
{
    public Button backBtn;

    public Button elimanateBtn;
    public Button chaseBtn;

    public Image[] outlines;
    public Text desTitleText;
    public Text desContentText;

    public Button matchBtn;

    public Text scoreText;

    public Button cancelMatchBtn;

    public GameObject matchTimeGo;

    public Button escBtn;

    public Text timeText;
    public Sprite[] sps;

    private CircleReducer reducer;

    public CircleMatchPageComponent parent;
    private float timer;

    /// <summary>
    /// Mode code sent to the server: 1 after the eliminate button, 2 after the chase button.
    /// </summary>
    private int type = 1;

    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<CircleReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

        elimanateBtn.onClick.AddListener(() =>
        {
            outlines[0].gameObject.SetActive(true);
            outlines[1].gameObject.SetActive(false);
            desTitleText.text = I18N.manager.GetText("EliMatch");
            desContentText.text = I18N.manager.GetText("EliMatchDes");
            type = 1;
        });
        chaseBtn.onClick.AddListener(() =>
        {
            outlines[0].gameObject.SetActive(false);
            outlines[1].gameObject.SetActive(true);
            desTitleText.text = I18N.manager.GetText("ChaseMatch");
            desContentText.text = I18N.manager.GetText("ChaseMatchDes");
            type = 2;
        });

        backBtn.onClick.AddListener(() =>
        {
            // Hands shortcut focus back to the parent page before asking the reducer to hide this
            // panel.
            ShortcutKeyCenter.center.currentInterface = parent.GetComponent<IShortcutHandler>();

            GameStatusManager.Inst().GetReducer<CircleReducer>().HideRankMatchPanel();
        });
        escBtn.onClick.AddListener(() => 
        {
            ShortcutKeyCenter.center.currentInterface = parent.GetComponent<IShortcutHandler>();

            GameStatusManager.Inst().GetReducer<CircleReducer>().HideRankMatchPanel();
        });
        matchBtn.onClick.AddListener(() =>
        {
            // The second argument is true only when the reducer's room type is Rank, so the same
            // button serves ranked and quick matches.
            NetworkController.manager.SendStartMatch(type, (reducer.GetCurrentStatus().roomType == CircleRoomType.Rank));
        });
        cancelMatchBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendExitMatch(type, (reducer.GetCurrentStatus().roomType == CircleRoomType.Rank));
        });
        // Simulates a click so the eliminate outline, its texts and type 1 are set before the
        // player chooses anything.
        elimanateBtn.onClick.Invoke();
    }

    void Update()
    {
        var status = reducer.GetCurrentStatus();

        // Restyling runs only while the panel's visibility and the status flag disagree; the
        // visibility sync at the end of Update, on frames where isDirty is set, brings them back
        // in line.
        if (matchTimeGo.activeSelf != status.showMatchTimePanel)
        {           
            if (status.showMatchTimePanel)
            {
                matchBtn.SetInteractable(false);
                matchBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Matching");
                matchBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("979797FF");
                matchBtn.image.sprite = sps[0];

                matchBtn.image.color = Color.white;
                backBtn.SetInteractable(false);
                escBtn.SetInteractable(false);
            }
            else
            {
                matchBtn.SetInteractable(true);
                matchBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("GameMatch");
                matchBtn.GetComponentInChildren<Text>().color = Color.black;
                matchBtn.image.sprite = sps[1];

                matchBtn.image.color = Util.ColorFromString("#ffd843ff");
                backBtn.SetInteractable(true);
                escBtn.SetInteractable(true);
            }
        }
        scoreText.text = GameController.manager.combatMan.summaryInfo.seasonScore.ToString();

        if (status.showMatchTimePanel)
        {
            // Elapsed time accumulates from frame deltas while matching and drops to zero as soon
            // as the flag clears, so each search counts from 0.
            timer += Time.deltaTime;
            timeText.text = I18N.manager.GetText("TimePassed") + ":" + UISceneGameCtrl.SecondToMinuteSecondString(timer);
        }
        else
        {
            timer = 0f;
        }

        // Panel visibility is only updated on frames where the inherited isDirty flag is set.
        if (!isDirty) return;
        matchTimeGo.gameObject.SetActiveFast(status.showMatchTimePanel);
    }

    public void SetMatchType(CircleRoomType type)
    {
        // The score shows only in Rank rooms for players with more than 10 total matches: a count
        // of 10 hides it, 11 shows it.
        scoreText.gameObject.SetActive(type == CircleRoomType.Rank && GameController.manager.combatMan.summaryInfo.TotalMatchCount > 10);
        scoreText.text = GameController.manager.combatMan.summaryInfo.seasonScore.ToString();
        if (type == CircleRoomType.Match)
        {
            backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("FastMatch");
        }
        else if (type == CircleRoomType.Rank)
        {
            backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("RankMatch");
        }
    }

    /// <summary>
    /// Each time the panel is enabled it takes keyboard shortcut focus and resets the selection to
    /// elimination mode.
    /// </summary>
    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
        elimanateBtn.onClick.Invoke();
    }

    /// <summary>
    /// Back is made non-interactable while matching, so Esc cannot leave the panel during a search.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        if (backBtn.interactable) backBtn.onClick.Invoke();
    }

    void IShortcutHandler.TabKeyOnClick()
    {

    }

    void IShortcutHandler.EnterKeyOnClick()
    {
        // Invokes the match handler directly, without checking matchBtn.interactable.
        matchBtn.onClick.Invoke();
    }

    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
    }
    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }
}
