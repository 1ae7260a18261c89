/*
 * Two home-page UI components that each read one reducer's status and redraw only when that status
 * is flagged dirty. ErrorHandlerComponent shows or hides the error dialog from the login status,
 * and its close button asks the reducer to dismiss the error. ActivityController toggles one
 * activity page per index.
 */
using DG.Tweening;
using LitJson;
using ReduxStyleStatus;
using sync_messages;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

public class ErrorHandlerComponent : ReduxStyleStatus.UIComponent
{

    public GameObject errorDialog;
    public Text errorContent;
    public Button errorCloseBtn;
    LoginReducer loginReducer;

    void Start()
    {
        loginReducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
        WatchForStatus(loginReducer.GetCurrentStatus());

        errorCloseBtn.onClick.AddListener(() =>
        {
            loginReducer.DismissError();
        });
    }

    void Update()
    {
        // Nothing is redrawn while the inherited isDirty flag is false.
        if (!isDirty)
            return;
        LoginStatus status = loginReducer.GetCurrentStatus();

        errorDialog.SetActiveFast(status.hasError);
        errorContent.text = status.errorMsg;
    }
}
public class ActivityController : ReduxStyleStatus.UIComponent
{
    HomePageReducer reducer;
    //2018年4月活动: 0 新用户三十天 ： 1 桔河 ： 2
    public List<GameObject> pages;


    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<HomePageReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

    }

    void Update()
    {
        if (!isDirty)
            return;
        HomePageStatus status = reducer.GetCurrentStatus();
        
        for(int i = 0; i < pages.Count; ++i)
        {
            // Page i is shown only when both activity flag i is 1 and the home config enables
            // activity i. For example, page 1 needs activityStatusList[1] == 1 and
            // showActivitys[1] true.
            pages[i].SetActiveFast(status.activityStatusList[i] == 1 && status.showActivitys[i]);
        }
    }
}
