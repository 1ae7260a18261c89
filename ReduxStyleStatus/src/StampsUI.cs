/*
 * Lists stamp packs and the user's point count. On enable it shows the cached count, fetches the
 * pack list, parses it into stampManager, then reuses or creates one StampItem per pack.
 * FetchPoint, called after a purchase, reloads the point balance into userInfo, refreshes
 * WorkoutReducer and runs an optional callback.
 */
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class StampsUI : MonoBehaviour
{
    public Button backBtn;
    public Text stampCountText;
    public StampItem stampItemPrefab;
    public Transform parent;


    void OnEnable()
    {
        stampCountText.text = GameController.manager.userInfo.point.ToString();
        // Errors are only logged, and the existing items stay as they were.
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/gpoint/list",
            GameController.manager.serverToken, data =>
            {
                GameController.manager.stampManager.ParseStampInfos(data);
                InitStampItems();
            }, code =>
            {
                Debug.Log("code : " + code);
            }));
    }

    void Start ()
    {
        backBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
    }

    
    

    void InitStampItems()
    {
        // Reuses existing items by position and instantiates only the shortfall; for example, 4
        // items for 6 packs fills 4 and creates 2.
        StampItem[] sts = parent.GetComponentsInChildren<StampItem>();
        for (int i = 0; i <  GameController.manager.stampManager.stampInfos.Count; ++i)
        {
            if (i < sts.Length)
            {
                sts[i].SetContent(GameController.manager.stampManager.stampInfos[i]);
            }
            else
            {
                StampItem item = GameObject.Instantiate(stampItemPrefab);
                item.SetContent(GameController.manager.stampManager.stampInfos[i]);
                item.transform.SetParent(parent, false);
            }
        }
        Util.DeleteChildren(parent, GameController.manager.stampManager.stampInfos.Count);
        
    }
    
    public void FetchPoint(Util.NoneParamFunction succeed = null)
    {
        GameController.manager.loadingUI.ShowWithText("");
        // Started on GameController rather than this object, so the request keeps running even if
        // this panel is deactivated.
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/gpoint",
            GameController.manager.serverToken, data =>
        {
            Debug.Log(data.ToJson());
            int point = (int) data["point"];
            GameController.manager.userInfo.point = point;
            
            ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.WorkoutReducer>().Refresh();
            // The callback runs before the loader is hidden, and on error it never runs.
            if(succeed != null)
                succeed();
            GameController.manager.loadingUI.Hide();
        }, code =>
        {
            GameController.manager.loadingUI.Hide();
            Debug.LogError("subscribe data error " + code);
        }));
    }
}
