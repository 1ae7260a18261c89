/*
 * Refreshes the live competition HUD every third frame: elapsed time, elevation, distance ridden
 * and left, road slope and a progress slider. All values come from the BikeManager and
 * GameController singletons. Nothing is cached between refreshes, so each refresh shows the
 * current state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CompetitionUI : MonoBehaviour
{
    public Text compTimeText;
    public Text compEleText;
    public Text compAccDisText;
    public Text compRemainDisText;
    public Text compSlopText;
    public Slider compDisSlider;
    public Image compSlopeImage;

    private void Update()
    {
        // This skips two of every three frames to cut the cost of rebuilding text.
        if (Time.frameCount % 3 != 0) return;

        // A startRidingTime of 0 means riding has not started. Otherwise the server time minus the
        // start gives milliseconds, and lastRacingTime is added in seconds. For example, a start
        // of 10,000 and now 25,500 gives 15.5 s plus lastRacingTime.
        if (BikeManager.manager.startRidingTime != 0)
            compTimeText.text = (Utils.Util.SecondToStirngWithFormat((NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime, "h:m:s:c"));
        else
            compTimeText.text = ("00:00:00.00");

        compEleText.text = (BikeManager.manager.statsData.totalElevation.ToString("0.0") + "<size=20>" + Utils.Util.GetUnit("m") + "</size>");

        // Distances under 1000 are shown as whole meters. Larger ones are shown in km with one
        // decimal, so 1534 becomes "1.5" km. The size tag shrinks the unit in rich text.
        if (BikeManager.manager.GetPlayer().AccumulateDistance < 1000)
            compAccDisText.text = BikeManager.manager.GetPlayer().AccumulateDistance.ToString("0") + "<size=20>" + Utils.Util.GetUnit("m") + "</size>";
        else
            compAccDisText.text = (BikeManager.manager.GetPlayer().AccumulateDistance / 1000).ToString("0.0") + "<size=20>" + Utils.Util.GetUnit("km") + "</size>";

        float tempRemain = GameController.manager.compLegInfo.distance - BikeManager.manager.GetPlayer().AccumulateDistance;
        // The remaining distance is clamped at 0 so it never goes negative after the leg distance
        // is passed.
        tempRemain = tempRemain <= 0 ? 0 : tempRemain;
        if (tempRemain < 1000)
            compRemainDisText.text = tempRemain.ToString("0") + "<size=20>" + Utils.Util.GetUnit("m") + "</size>";
        else
            compRemainDisText.text = (tempRemain / 1000).ToString("0.0") + "<size=20>" + Utils.Util.GetUnit("km") + "</size>";


        compSlopText.text = (GameController.manager.compMan.routeDataMan.Slope.ToString("0.0") + "%");

        // A slope of at least 0.05 tilts the icon +15°, a slope of at most -0.05 tilts it -15°,
        // and anything between resets it to level. Each case also gets its own color.
        if (GameController.manager.compMan.routeDataMan.Slope >= 0.05f)
        {
            compSlopeImage.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 15f));
            compSlopeImage.color = Utils.Util.ColorFromString("#CC4545");
        }
        else if (GameController.manager.compMan.routeDataMan.Slope <= -0.05f)
        {
            compSlopeImage.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -15f));
            compSlopeImage.color = Utils.Util.ColorFromString("#4EA867");
        }
        else
        {
            compSlopeImage.transform.localRotation = Quaternion.Euler(Vector3.zero);
            compSlopeImage.color = Utils.Util.ColorFromString("#496796");
        }

        // Gives the fraction of the leg completed, for example 2500 / 10000 = 0.25.
        compDisSlider.value = BikeManager.manager.GetPlayer().AccumulateDistance / GameController.manager.compLegInfo.distance;
    }
}
