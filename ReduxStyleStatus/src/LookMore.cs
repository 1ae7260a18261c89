/*
 * Clicking asks the customer service endpoint for more messages and feeds the reply into the home
 * page reducer. The request is a GET carrying the server token and the time of the first message
 * in the current list. The reply is parsed into the reducer's status and the page is refreshed. An
 * empty reply sets isDataNull, which stops later clicks and hover highlighting until the object is
 * enabled again.
 */
using ReduxStyleStatus;
using LitJson;
using SmartHTTP;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class LookMore : UIComponent
    , IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public GameObject lookMore;

    private bool isDataNull = false;
    public void OnPointerClick(PointerEventData eventData)
    {
        if(isDataNull)
        {
            return;
        }
        HomePageStatus hp = GameStatusManager.Inst().GetReducer< HomePageReducer>().GetCurrentStatus();
        // Nothing is sent for an empty list, since the query needs its first message's time.
        // Request errors are only logged.
        if (hp.customMessageList.Count == 0)
            return;
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service?timestamp=" + hp.customMessageList[0].time.ToString(), GameController.manager.serverToken, (data) =>
        {
            Debug.Log(data.ToJson());
            if (data.Count == 0)
            {
                isDataNull = true;
            }
            else
            {
                isDataNull = false;
            }
            GameStatusManager.Inst().GetReducer<HomePageReducer>().GetCurrentStatus().isSendBtnClick = false;
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ParseMessageList(data);
            GameStatusManager.Inst().GetReducer<HomePageReducer>().Refresh();
        }, (code) => {
            Debug.Log("Error:" + code);
        }, null));
        

    }
    private void OnEnable()
    {
        this.isDataNull = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isDataNull)
        {
            return;
        }
        // Hover raises the highlight alpha to 0.25; exit drops it back to 0.1 even when isDataNull
        // is set.
        this.lookMore.GetComponent<Image>().color = Util.ColorFromString("#8CA6D8", 0.25f);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        this.lookMore.GetComponent<Image>().color = Util.ColorFromString("#8CA6D8", 0.1f);
    }

    // Update is called once per frame
    void Update () {
		
	}

    private int GetTimeStamp(DateTime dt)
    {
        // Returns the seconds from eight hours after the Unix epoch to dt. Convert.ToInt32 rounds
        // the value and throws an OverflowException once the span leaves the int range.
        DateTime dtSample = new DateTime(1970, 1, 1, 8, 0, 0);
        int totalseconds = Convert.ToInt32((dt - dtSample).TotalSeconds);
        return totalseconds;
    }
}
