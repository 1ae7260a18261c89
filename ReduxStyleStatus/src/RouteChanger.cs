/*
 * Lets the player pick the next route near the end of the current one, and applies the pick once
 * that window is left. Each frame outside Competition, Workout and Match, it refreshes the
 * candidate list when the route or direction changes. It also shows a road-name tip on entering a
 * non-connected road, and shows the choice buttons while CanSelectRoute holds. The static route
 * field holds the pick and is cleared after the window.
 */
using UnityEngine;
using Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class RouteChanger : MonoBehaviour {

    /// <summary>
    /// Only read and reset to null here; null means no pick is pending.
    /// </summary>
    public static NextRouteCandidate route = null;
    public List<ChooseRoadBtn> btns;
    public GameObject changeRoadTip;
    public Text changeRoadText;

    CanvasGroup cg;

    bool prevDir;

    Coroutine hideCor = null;

    void Start() {
        cg = GetComponent<CanvasGroup>();
    }
    /// <summary>
    /// Starts at -1, so the first Update always fills routeList and may show the tip.
    /// </summary>
    int prevRouteId = -1;
    List<NextRouteCandidate> routeList;
    // Update is called once per frame
    void Update() {

        if (GameController.manager.CurMatchType == MatchType.Competition || GameController.manager.CurMatchType == MatchType.Workout ||
            GameController.manager.CurMatchType == MatchType.Match) {
            return;
        }

        FixRouteControl fC = BikeManager.manager.GetPlayer().GetComponent<FixRouteControl>();
        if (prevRouteId != BikeManager.manager.GetPlayer().Tracker.route.id || prevDir != BikeManager.manager.GetPlayer().Direction) {

            routeList = fC.GetCandicateNextRoute();
            if(prevRouteId!= BikeManager.manager.GetPlayer().Tracker.route.id && !BikeManager.manager.GetPlayer().Tracker.route.isConnectedRoad) {
                ShowChangeRoadTip(RoadNameId.GetRoadNameById(BikeManager.manager.GetPlayer().Tracker.route.id));
            }
            prevRouteId = BikeManager.manager.GetPlayer().Tracker.route.id;
            prevDir = BikeManager.manager.GetPlayer().Direction;
        }
        if (CanSelectRoute()) {
            Util.SetCanvasGroupState(true, cg);

            // Buttons appear only when there are at least two candidates; spare buttons are
            // hidden, so three candidates with four buttons shows the first three.
            for (int i = 0; i < btns.Count; i++) {
                if (routeList.Count > 1 && i < routeList.Count) {
                    btns[i].SetContent(routeList[i], RoadNameId.GetRoadNameById(routeList[i].id));
                    btns[i].gameObject.SetActiveFast(true);
                } else {
                    btns[i].gameObject.SetActiveFast(false);
                }
            }

        } else {
            if (route != null) {
                Debug.Log("id : " + route.id);
                // The pick is applied only when the default next route's toRoute id differs from
                // the pick's passbyId.
                if (BikeManager.manager.GetPlayer().Tracker.net.GetNextRoute(BikeManager.manager.GetPlayer(), BikeManager.manager.GetPlayer().Tracker.route.id, BikeManager.manager.GetPlayer().Direction).toRoute.id != route.passbyId) {
                    fC.ApplyNextRouteSelection(route);
                    //Now Checking whether we take the full distance
                    float distanceToDrive = GameController.manager.exerInfo.distance - BikeManager.manager.GetPlayer().AccumulateDistance;
                    float tmpDis= BikeManager.manager.GetPlayer().Direction?(BikeManager.manager.GetPlayer().Tracker.route.totalDistance - BikeManager.manager.GetPlayer().CurrentDistance):BikeManager.manager.GetPlayer().CurrentDistance;
                    if (distanceToDrive > tmpDis)
                    {
                        GameController.manager.CurMatchType = MatchType.FreeRiding;
                        BikeManager.manager.StopSimulate();
                    }
                    Debug.Log("Change route to " + route.id);
                }

                route = null;
            }
            Util.SetCanvasGroupState(false, cg);
        }
    }
    bool CanSelectRoute() {

        MBike player = BikeManager.manager.GetPlayer();


        // The window is 50 to 500 from the route end in the travel direction: forward on a 2000
        // route that is 1500 to 1950, and backward it is 50 to 500.
        bool ad = player.Direction && player.CurrentDistance <= player.Tracker.route.totalDistance - 50 && player.CurrentDistance >= player.Tracker.route.totalDistance - 500;
        bool br = !player.Direction && player.CurrentDistance <= 500 && player.CurrentDistance >= 50;
        // routeList must exist, so no window opens before the first refresh.
        if ((ad || br) && routeList != null) return true;
        return false;

    }

    public bool CanRevertDirection() {
        if (BikeManager.manager.GetPlayer().Tracker == null ||
            BikeManager.manager.GetPlayer().Tracker.route == null ||
            BikeManager.manager.GetPlayer() == null)
            return false;

        // Reversing is allowed when the route is not forbidden in the opposite direction and the
        // match type is not Competition, Match or TeamWorkout.
        return !BikeManager.manager.routeNet.isRouteForbidden(BikeManager.manager.GetPlayer().Tracker.route.id, !BikeManager.manager.GetPlayer().Direction) &&
            GameController.manager.CurMatchType != MatchType.Competition &&
            GameController.manager.CurMatchType != MatchType.Match &&
            GameController.manager.CurMatchType != MatchType.TeamWorkout;

    }

    void ShowChangeRoadTip(string roadName) {
        changeRoadText.text = I18N.manager.GetText("BLS_849") + roadName;
        changeRoadTip.SetActive(true);
        // Stops an earlier hide timer so it cannot hide this newer tip early; the timer runs on
        // GameController.
        if (hideCor != null) 
            GameController.manager.StopCoroutine(hideCor);
        hideCor =GameController.manager.StartCoroutine(HideChangeRoadTip());
    }
    IEnumerator HideChangeRoadTip() {
        // A realtime wait, so the three seconds pass regardless of the time scale.
        yield return new WaitForSecondsRealtime(3f);
        changeRoadTip.SetActive(false);
    }
}
