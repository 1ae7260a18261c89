/*
 * Drives the stage-race HUD: a rotating rank board, a pre-start banner, a live status panel and a
 * timed result panel. Update counts down swithTimer and advances the rank board on every second
 * expiry, while a coroutine flips the board when the focus player's direction no longer matches
 * it. StartRacing begins timing on the realtime clock. Update then compares the elapsed time with
 * the top three stored results to show the place the player would take. BeginEndRacing or
 * CancelRacing stop the live panel, and EndRacing shows results that hide after five seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RoadStage : MonoBehaviour {

	private float startTime;
	private float endTime;

	public Image topImage;
	public StageConfig sConfig ;

	private bool isStart;
	
	public Text typeText;
	public Image placeIcon;
	public Text placeText;
	public Canvas statusPanel;

	public Text userName;
	public Text userRecord;
	public Text record;
	public Text placeUsername;
	public Text RemainingDistance;

	public GameObject resultPanel;
	public I18NText reusltTypeText;
	public Text resultPlaceText;
	public Image reseltTopBg;

	//leader borders
	public Button leftSwitch;
	public Button rightSwitch;

	public GameObject preStartPanel;
	public Text preTypeText;
	public Image preStartPanelBg;

	private string curPreStartType = string.Empty;

	public bool disableAutoSwitch = false;
    public RankListUICtrl rankBoard;

    /// <summary>
    /// Toggles on each timer expiry, so SwitchRight fires only on every second one; at 5 s per tick
    /// the board advances every 10 s.
    /// </summary>
    private bool switchWholePanel = false;

    /// <summary>
    /// Countdown in seconds. Every manual or automatic switch resets it to 5, and a board being
    /// operated by the user holds it there.
    /// </summary>
    public float swithTimer = 10;
	
	public void SwitchBoard(string type, bool direction)
	{
        switchWholePanel = false;
        swithTimer = 5;
        rankBoard.Switch(type, direction);
	}

    public void SwithBoardWhenTurning()
    {
        // Keeps the board's rank type and flips only its direction.
        SwitchBoard(rankBoard.type, !rankBoard.direction);
    }

	public void LockAutoSwitch()
	{
		disableAutoSwitch = true;
	}

	public void UnlockAutoSwitch()
	{
		disableAutoSwitch = false;
	}

	void SwitchLeft()
	{
		rankBoard.PrevRank();
        swithTimer = 5;
	}

	void SwitchRight()
	{
        rankBoard.NextRank();
        swithTimer = 5;
    }

	public bool IsRacing() {
		return this.isStart;
	}
    
	// Use this for initialization
	void Start () {
		isStart = false;

		leftSwitch.onClick.AddListener(SwitchLeft);
		rightSwitch.onClick.AddListener(SwitchRight);

		StartCoroutine("CheckingStageDirection");
	}

	IEnumerator CheckingStageDirection()
	{
		while ( true )
		{
			yield return new WaitForSeconds(1);
			if ( BikeManager.manager != null && BikeManager.manager.GetFocusPlayer() != null && BikeManager.manager.GetFocusPlayer().Direction != this.rankBoard.direction )
			{
				SwithBoardWhenTurning();
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
        // The timer is frozen while auto switching is locked, but user operation of the board
        // still resets it.
        if (!disableAutoSwitch) swithTimer -= Time.deltaTime;
        if (rankBoard.IsOpByUser()) swithTimer = 5;

        if (swithTimer < 0)
        {
            swithTimer = 5;
            if (!switchWholePanel)
            {
                switchWholePanel = true;
            }
            else 
            {
                SwitchRight();
                switchWholePanel = false;
            }
        }

		if ( isStart )
		{
           

			endTime = Time.realtimeSinceStartup;
			float elapsed = endTime - startTime;
			// Uses the absolute gap to the stage end, so it reads positive whichever way the
			// player rides.
			float distance = Mathf.Abs(sConfig.end - BikeManager.manager.GetPlayer().CurrentDistance);
            //find out place
            StageRankItem place = null;
            int ridx = -1;
            StageRankWrap content = GameController.manager.stageMan.GetRankContent(sConfig.type, sConfig.direction);
            
            // Reads the ranks in order and takes the first of at most three whose time exceeds the
            // elapsed time. With records 60, 75 and 90 s and 70 s elapsed, this shows 2nd with the
            // 75 s record.
            for ( int i = 0; i < 3 && i < content.count; i ++ )
            {
                if ( content.items[i].secs > elapsed )
                {
                    place = content.items[i];
                    ridx = i + 1;
                    break;
                }
            }
            
            if (ridx == -1)
            {
                // Shows dashes when the elapsed time has passed every shown record or none exist.
                placeText.text = "--";
                record.text = "--";
                placeUsername.text = "--";
            }
            else
            {
                switch (ridx)
                {
                    case 1:
                        placeText.text = "1st";
                        break;
                    case 2:
                        placeText.text = "2nd";
                        break;
                    case 3:
                        placeText.text = "3rd";
                        break;
                }
                placeUsername.text = place.name;
                record.text = FormatTime(place.secs);
            }


			userRecord.text = FormatTime(elapsed);
			RemainingDistance.text = distance.ToString("0");
		
		}
		
	}
	
	public void StartRacing(StageConfig config)
	{
		sConfig = config;
		isStart = true;
		// realtimeSinceStartup ignores Time.timeScale, so slowing or pausing game time does not
		// stop the race clock.
		startTime = Time.realtimeSinceStartup;
		typeText.text = I18N.manager.GetText(sConfig.type);
		// Type names are compared without case; any other type keeps the current top color.
		if(config.type.ToLower() == "sprinting"){
			topImage.color = Utils.Util.sprintColor;
		}else if(config.type.ToLower() == "climbing"){
			topImage.color = Utils.Util.climbColor;
		}
		
		
		placeIcon.sprite = sConfig.placeImage;
		placeText.text = "1st" ;
		userName.text = BikeManager.manager.GetPlayer().NickName ;
		userRecord.text = "00:00.00";
		RemainingDistance.text = "0";
		statusPanel.gameObject.SetActive(true);
	}
	
	public void StartPreRacing(StageConfig config,float distance)
	{
		this.curPreStartType = config.type;
		
		if(config.type.ToLower() == "sprinting"){
			this.preStartPanelBg.color = Utils.Util.sprintResultColor;
			this.preTypeText.text = I18N.manager.GetText("Will")+ distance.ToString("0") + I18N.manager.GetText("mEnter") + I18N.manager.GetText(config.type);
		}else if(config.type.ToLower() == "climbing"){
			this.preStartPanelBg.color = Utils.Util.climbResultColor;
			this.preTypeText.text = I18N.manager.GetText("Will")+ distance.ToString("0") + I18N.manager.GetText("mEnter") + I18N.manager.GetText(config.type);
		} else {
			this.preStartPanelBg.color = Utils.Util.singleLapResultColor;
			this.preTypeText.text = I18N.manager.GetText("Will")+ distance.ToString("0") + I18N.manager.GetText("mFinish") + I18N.manager.GetText(config.type);
		}
		
		preStartPanel.gameObject.SetActive(true);
	}
	
	public void BeginEndPreStart(string t)
	{
		// Ignores end signals for a stage type other than the one whose banner is showing.
		if ( t != this.curPreStartType ) return;
		preStartPanel.gameObject.SetActive(false);
	}
	
	public void BeginEndRacing()
	{
		isStart = false;
		statusPanel.gameObject.SetActive(false);
	}

	public void EndRacingAddti(sync_messages.StageAchieve sa)
	{
		resultPlaceText.text = I18N.manager.GetText("Congrtulation") + sa.rank.ToString() + I18N.manager.GetText("placeBack");
	}
	
	public void EndRacing(sync_messages.StageAchieve sa)
	{
		float elapsed = (float)sa.score;

		resultPanel.gameObject.SetActive(true);

		if(sa.record)
		{
			resultPlaceText.text = "";
		}
		else
		{
			//Show "ExistBetterRecord"
			resultPlaceText.text = I18N.manager.GetText("ExistBetterRecord");
		}
		
		Debug.Log ("key : " + sConfig.type);
		I18NText textSection = reusltTypeText;
		textSection.key = sConfig.type;
		textSection.Refresh();
        if(sConfig.type.ToLower() == "sprinting"){
            this.reseltTopBg.color = Utils.Util.sprintResultColor;

		}else if(sConfig.type.ToLower() == "climbing"){
            this.reseltTopBg.color = Utils.Util.climbResultColor;
			
		} else {
            this.reseltTopBg.color = Utils.Util.singleLapResultColor;
		}

		// Hides the result panel five seconds later.
		StartCoroutine("VanishResultPanel");
	}
	
	IEnumerator VanishResultPanel()
	{
		yield return new WaitForSeconds(5);
		resultPanel.gameObject.SetActive(false);
	}
	
	public void CancelRacing()
	{
		isStart = false;
		statusPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Formats seconds as mm:ss.ss below an hour and hh:mm:ss from an hour on, so 75.5 gives
	/// 01:15.50 and 3725 gives 01:02:05.
	/// </summary>
	private string FormatTime(float secs )
	{

		int intM = ( int ) ( secs / 60 );
		float remain = secs - intM * 60;
		
		if ( intM < 60 ) return intM.ToString("00") + ":" +remain.ToString("00.00");
		int h = (int)(intM / 60);
		intM %= 60 ;
		return h.ToString("00") + ":" + intM.ToString("00") + ":" + remain.ToString("00");
	}
	
}
