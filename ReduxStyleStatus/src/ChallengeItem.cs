/*
 * One challenge row. SetContent fills the description, a plus-prefixed score and a state-dependent
 * button, and stores which page the button opens. Clicking closes the activity page through
 * HomePageReducer, then opens training, free riding, match or road selection for destinations 0 to
 * 3.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeItem : MonoBehaviour
{

    public Text desText;
    public Text scoreText;
    public Button finishBtn;
    /// <summary>
    /// Needs two sprites: index 1 for the open state, index 0 for both closed states.
    /// </summary>
    public Sprite[] btnBgs;

    private Color grayScoreColor = Utils.Util.ColorFromString("#95949BFF");
    private Color yellowScoreColor = Utils.Util.ColorFromString("#FD9D01FF");
    private Color finishedBtnTextColor = Utils.Util.ColorFromString("#52535AFF");
    private Color toFinishBtnTextColor = Color.black;

    /// <summary>
    /// Set by SetContent; ActivityPageComponent passes the row's position, 0 to 3.
    /// </summary>
    private int destPageIdx;

    // Use this for initialization
    void Start()
    {
        finishBtn.onClick.AddListener(() =>
        {
            // The activity page is closed first for every destination, including unknown ones that
            // open nothing.
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, -1);
            switch(destPageIdx)
            {
                case 0:
                    GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowTrainingPage();
                    break;
                case 1:
                    GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowFreeRidingPage();
                    break;
                case 2:
                    GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowMatchPage();
                    break;
                case 3:
                    GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoad(false);
                    break;
                default:
                    break;
            }

        });
    }

    public void SetContent(string des, int score, int state, int destIdx)
    {
        this.destPageIdx = destIdx;
        this.desText.text = des;
        // A score of 50 shows as +50.
        this.scoreText.text = "+" + score.ToString();
        // State 0 leaves the button clickable with a gray score. State 1 shows a yellow score and
        // a disabled finished button, and state 2 a gray score and a disabled unfinished button.
        // Other states keep the previous call's look.
        switch (state)
        {
            case 0:
                this.scoreText.color = this.grayScoreColor;
                this.finishBtn.GetComponent<Image>().sprite = this.btnBgs[1];
                this.finishBtn.GetComponentInChildren<Text>().color = this.toFinishBtnTextColor;
                this.finishBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("ToFinish");
                this.finishBtn.interactable = true;
                break;
            case 1:
                this.scoreText.color = this.yellowScoreColor;
                this.finishBtn.GetComponent<Image>().sprite = this.btnBgs[0];
                this.finishBtn.GetComponentInChildren<Text>().color = this.finishedBtnTextColor;
                this.finishBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("AlreadyFinished");
                this.finishBtn.interactable = false;
                break;
            case 2:
                this.scoreText.color = this.grayScoreColor;
                this.finishBtn.GetComponent<Image>().sprite = this.btnBgs[0];
                this.finishBtn.GetComponentInChildren<Text>().color = this.finishedBtnTextColor;
                this.finishBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("UnFinished");
                this.finishBtn.interactable = false;
                break;
            default:
                break;
        }
    }

}
