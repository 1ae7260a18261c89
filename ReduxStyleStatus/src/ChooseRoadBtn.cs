/*
 * One button for a candidate next route at a junction. SetContent shows the route's name, its
 * length in km, its climb in the travel direction and a turn icon. It also marks the button chosen
 * when its candidate is the static RouteChanger.route. Clicking stores this button's candidate
 * there, so every button shares that one static as the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using Fit;
using Utils;

public class ChooseRoadBtn : MonoBehaviour
{
    public Sprite[] directionSprites;
    public Sprite[] bgSprites;

    public Image backgroundImage;
    public Image directionIcon;
    public Text roadNameText;
    public Text distanceText;
    public Text climbText;
    public Slider distanceSlider;

    public GameObject chooseGameObj;

    private NextRouteCandidate selectRoute;

    void Start()
    {
        chooseGameObj.SetActive(false);
        GetComponent<Button>().onClick.AddListener(() => { RouteChanger.route = selectRoute; });
    }
    
    public void SetContent(NextRouteCandidate route, string name)
    {
        selectRoute = route;

        roadNameText.text = name;

        MBike player = BikeManager.manager.GetPlayer();
        // cr is looked up by the candidate's sourceID and gives the length used for the slider.
        // cr2 is looked up by its id and gives the shown distance and climb.
        CatmullRomSpline cr = player.Tracker.net.GetRouteById(route.sourceID);
        CatmullRomSpline cr2 = player.Tracker.net.GetRouteById(route.id);

        distanceText.text = (cr2.totalDistance / 1000).ToString("0.0") + "<size=20>km</size>";
        climbText.text = ((route.direction ? cr2.forwardElevation : cr2.backwardElevation)).ToString("0") +
                         "<size=20>m</size>";

        // Index into directionSprites: 0 is straight, 1 is left, 2 is right. Any other tag clears
        // the icon.
        switch (route.dirTag)
        {
            case RouteConnectionDirTag.Left:
                directionIcon.sprite = directionSprites[1];
                break;
            case RouteConnectionDirTag.Straight:
                directionIcon.sprite = directionSprites[0];
                break;
            case RouteConnectionDirTag.Right:
                directionIcon.sprite = directionSprites[2];
                break;
            default:
                directionIcon.sprite = null;
                break;
        }

        // Example going forward on a 2000 m cr at 1700 m: (1700 - 2000 + 500) / 480 is about 0.42.
        // Example going backward at 260 m: (500 - 260) / 480 is 0.5.
        distanceSlider.value = player.Direction
            ? (player.CurrentDistance - cr.totalDistance + 500) / 480
            : (500 - player.CurrentDistance) / 480;

        // When nothing is chosen yet, the candidate whose passbyId matches the route the network
        // would take next becomes the default choice.
        if (RouteChanger.route == null &&
            player.Tracker.net.GetNextRoute(player, player.Tracker.route.id, player.Direction).toRoute.id ==
            selectRoute.passbyId)
        {
            RouteChanger.route = selectRoute;
        }

        // A reference comparison with the shared selection. bgSprites[0] marks the chosen button
        // and bgSprites[1] marks the others.
        if (RouteChanger.route == selectRoute)
        {
            chooseGameObj.SetActiveFast(true);
            distanceSlider.gameObject.SetActiveFast(true);
            backgroundImage.sprite = bgSprites[0];
        }
        else
        {
            chooseGameObj.SetActiveFast(false);
            distanceSlider.gameObject.SetActiveFast(false);
            backgroundImage.sprite = bgSprites[1];
        }
    }
}
