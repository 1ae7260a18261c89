/*
 * Wires a back button that asks the home-page reducer to hide the road-selection view through
 * ShowSelectRoad(false).
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

public class SelectRoadSpecial : MonoBehaviour
{
    public Button backBtn;

    RealMapLine line;

    void Start()
    {
        backBtn.onClick.AddListener(() => 
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoad(false);
        });
    }

    void Update()
    {
    }
}
