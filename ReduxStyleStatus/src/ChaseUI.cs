/*
 * Entry point for the chase race UI. It forwards show and hide calls to the info page, the result
 * page and the real-time bar. The info page gets a localized "Chaserace" title. Both result calls
 * catch any exception and write it to the error log instead of passing it to the caller.
 */
using UnityEngine;

public class ChaseUI : MonoBehaviour {
    public EliminatePlayerInfo infoPage;
    public CircleMatchResultControl resultPage;
    public ChaseRealTimeInfo chaseRealTimePage;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void ShowInfoPage() {
        infoPage.Show(I18N.manager.GetText("Chaserace"));
    }

    public void HideInfoPage() {
        infoPage.Hide();
    }

    public void ShowResultPage() {
        // An exception from the result page is logged twice: once as a fixed message and once as
        // the exception itself.
        try
        {
            resultPage.Show();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Issue show chasing race result without the score received");
            Debug.LogError(e);
        }
    }

    public void UpdateResult() {
        try
        {
            // Uses the same catch-and-log handling as ShowResultPage for refreshing the result
            // list.
            resultPage.ShowResultList();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Issue show chasing race result without the score received");
            Debug.LogError(e);
        }
    }

    public void ShowRealTimePage() {
        chaseRealTimePage.Show();
    }

    public void HideRealTimePage() {
        chaseRealTimePage.Hide();
    }
}
