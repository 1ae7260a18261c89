/*
 * Home-page button for the activity at index. Most indexes just open that activity through
 * HomePageReducer, while index 2 first loads the road lines from the server under a loading
 * overlay. On success the lines are parsed into realMapStore and the special-road selection page
 * is opened; on failure the error code is logged. Both paths hide the overlay.
 */
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;

public class ActivityButton : MonoBehaviour
{

    private Button btn;
    public int index;

    private void Start()
    {
        btn = GetComponent<Button>();
        btn.onClick.AddListener(() =>
        {
            Debug.Log("CurrentIndex : " + index);
            if (index != 2)
            {
                GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(true, index);
            }
            else
            {
                GameController.manager.loadingUI.ShowWithText("");
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/line", GameController.manager.serverToken, (data) =>
                {
                    Debug.Log(LitJson.JsonMapper.ToJson(data));
                    GameController.manager.realMapStore.ParseLines(data);

                    JHRiverManage manager = JHRiverManage.Instance;

                    // Runs once per key, setting that road and showing the page; with no keys
                    // nothing opens and only the overlay is hidden.
                    foreach (string line in manager.special_list.Keys)
                    {
                        GameStatusManager.Inst().GetReducer<SelectRoadReducer>().SetSelectRoad(line);
                        GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoadSpecial();
                    }
                    GameController.manager.loadingUI.Hide();
                }, (code) =>
                {
                    Debug.LogError("Query Roads failed with code; " + code);
                    GameController.manager.loadingUI.Hide();
                }, null));

            }
        });
    }

}
