/*
 * Gives one place to drive the team-elimination screens, forwarding each call to the info page,
 * the result page or the real-time page.
 */
using UnityEngine;

public class TeamEliminateUI : MonoBehaviour {

    public EliminatePlayerInfo infoPage;

    public CircleMatchResultControl resultPage;

    public TeamRealTimeInfo realTimePage;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowInfoPage()
    {
        infoPage.Show("组队淘汰赛");
    }

    public void HideInfoPage()
    {
        infoPage.Hide();
    }

    public void ShowResultPage()
    {
        resultPage.Show();
    }

    public void UpdateResult()
    {
        // Any exception from building the result list is logged with a fixed message and is not
        // passed on to the caller.
        try
        {
            resultPage.ShowResultList();
        }
        catch (System.Exception ex) {
            Debug.LogError("Issue show chasing race result without the score received");
            Debug.LogError(ex);

        }
        
    }

    public void ShowRealTimePage()
    {
        realTimePage.Show();
    }

    public void HideRealTimePage()
    {
        realTimePage.Hide();
    }
}
