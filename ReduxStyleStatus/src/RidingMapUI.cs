/*
 * Fills the mini map and big map panels with a title, a name and an optional icon chosen by the
 * current match type. Start finds the shared RouteMinMap by tag and wires the big map close
 * button. For road challenges, Start also marks the route's start and end on that map. Update then
 * rewrites the labels every frame from GameController and BikeManager state, so they follow route
 * changes without any events.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class RidingMapUI : MonoBehaviour {

    public GameObject BigMap;

    /// <summary>
    /// Returns the map found in Start. It stays null for match types outside the six that Start
    /// checks.
    /// </summary>
    public RouteMinMap MinMap
    {
        get
        {
            return minMap;
        }
    }
    public Button bigMapClose;

    private RouteMinMap minMap;

    public SlideText miniNameText;

    public Image compIconImg;

    public Text bigMapTitleText;

    public SlideText bigMapNameText;

    public Sprite[] compSps;

    void Start()
    {
        if (GameController.manager.CurMatchType == MatchType.FreeRiding || GameController.manager.CurMatchType == MatchType.RoadChallenge
            || GameController.manager.CurMatchType == MatchType.Competition || GameController.manager.CurMatchType == MatchType.Workout 
            || GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            // Only these six match types look up the map, so minMap is assigned only for them. Its
            // parent is then placed at (0, 400, 0).
            minMap = GameObject.FindWithTag("Map").GetComponent<RouteMinMap>();
            minMap.transform.parent.position = new Vector3(0, 400, 0);
        }

        // Closing the big map also calls ChangeCameraView(false) on the mini map, which relies on
        // minMap having been found above.
        bigMapClose.onClick.AddListener(() => {
            BigMap.SetActive(false);
            minMap.ChangeCameraView(false);
        });
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
        {
            InitRoadChallengeData();
        }
    }


    void Update()
    {

        // Runs every frame. Match types without a case leave the texts as they were.
        switch (GameController.manager.CurMatchType)
        {
            case MatchType.RoadChallenge:
                miniNameText.Text = GameController.manager.exerInfo.name;
                bigMapTitleText.text = I18N.manager.GetText("BLS_207");
                bigMapNameText.Text = GameController.manager.exerInfo.name;
                compIconImg.gameObject.SetActiveFast(false);
                break;
            case MatchType.FreeRiding:
                miniNameText.Text = I18N.manager.GetText("BLS_205");
                bigMapTitleText.text = I18N.manager.GetText("BLS_208");
                bigMapNameText.Text = RoadNameId.GetRoadNameById(BikeManager.manager.GetPlayer().Tracker.route.id);
                compIconImg.gameObject.SetActiveFast(false);
                break;
            case MatchType.Competition:
                miniNameText.Text = GameController.manager.compLegInfo.name;
                compIconImg.gameObject.SetActiveFast(true);

                // Story routes use compSps[0] and Basic routes use compSps[1]. Any other route
                // type keeps the previous sprite.
                if(GameController.manager.compLegInfo.routeType == RouteType.Story)
                {
                    bigMapTitleText.text = I18N.manager.GetText("BLS_207");

                    compIconImg.sprite = compSps[0];
                }
                else if(GameController.manager.compLegInfo.routeType == RouteType.Basic)
                {
                    bigMapTitleText.text = I18N.manager.GetText("BLS_209");

                    compIconImg.sprite = compSps[1];
                }
                // The title is set again here: Story gives BLS_207 and every other route type
                // gives BLS_209.
                bigMapTitleText.text = GameController.manager.compLegInfo.routeType == RouteType.Story ? I18N.manager.GetText("BLS_207") : I18N.manager.GetText("BLS_209");
                bigMapNameText.Text = GameController.manager.compLegInfo.name;
                break;
            case MatchType.Workout:
                bigMapTitleText.text = I18N.manager.GetText("BLS_210");
                bigMapNameText.Text = RoadNameId.GetRoadNameById(BikeManager.manager.GetPlayer().Tracker.route.id);
                miniNameText.Text = RoadNameId.GetRoadNameById(BikeManager.manager.GetPlayer().Tracker.route.id);
                compIconImg.gameObject.SetActiveFast(false);
                break;
            // Match and TeamWorkout share this branch. The mini label shows the selected event's
            // name instead of the road name.
            case MatchType.Match:
            case MatchType.TeamWorkout:
                bigMapTitleText.text = I18N.manager.GetText("BLS_210");
                bigMapNameText.Text = RoadNameId.GetRoadNameById(BikeManager.manager.GetPlayer().Tracker.route.id);
                miniNameText.Text = GameController.manager.eventManager.selectedInfo.name;
                compIconImg.gameObject.SetActiveFast(false);
                break;
        }
    }




    /// <summary>
    /// Marks the challenge route on the mini map, reading exerInfo.lines and exerInfo.directions as
    /// parallel lists. The last entry becomes the end and the first becomes the start. It expects
    /// at least one line: with three lines, the end uses lines[2] with directions[2] and the start
    /// uses lines[0] with directions[0].
    /// </summary>
    private void InitRoadChallengeData()
    {
        int count = GameController.manager.exerInfo.lines.Count;
        minMap.ShowWithRoadId(GameController.manager.exerInfo.lines.ToArray());
        LineRenderer startRoad = minMap.GetRoadById(GameController.manager.exerInfo.lines[count - 1]);
        bool startDir = GameController.manager.exerInfo.directions[count - 1];
        minMap.SetEnd(startRoad, startDir, -1);
        for (int i = 0; i < GameController.manager.exerInfo.lines.Count; i++)
        {
            LineRenderer line = minMap.GetRoadById(GameController.manager.exerInfo.lines[i]);
            // A road id with no LineRenderer logs an error and stops the walk, so a missing first
            // road leaves no start marker.
            if (line == null)
            {
                Debug.LogError("route not found");
                break;
            }
            if (i == 0)
            {
                minMap.SetStart(line, GameController.manager.exerInfo.directions[i], -1);
            }
        }
        // The map is hidden once its markers are set.
        minMap.gameObject.SetActive(false);
    }
}
