/*
 * Draws a workout power chart. SetTargetData turns the steps into a stepped target line and sizes
 * the axes. SetAxis reads the axis maximum that SetTargetData set, so it must run after it, and
 * relabels the y axis around the user's FTP. Update hands the target line to its series and
 * samples the player's power about every five seconds onto the real series.
 */
using UnityEngine;
using System.Collections.Generic;

public class RealTimeChartSetter : MonoBehaviour {

    [SerializeField]
    private bool enableAutoUpdatePlayer = true;

    public WMG_Axis_Graph graph;
    public WMG_Series series_target;
    public WMG_Series series_real;

    private float max_x = 100;
    private float max_y = -1;
    private float time = 10f;
    /// <summary>
    /// Stays negative until the first power sample is plotted.
    /// </summary>
    private float last_duration = -1f;

    private bool shouldChange;
    private List<Vector2> result;

    public void SetTargetData(Workout w) {
        max_x = w.duration;
        result = new List<Vector2>();
        float currentTime = -1;
        float accTime = 0;
        for (int i = 0; i < w.stepList.Count; ++i) {
            var step = w.stepList[i];
            float currentPower = 0;
            if (w.isFTP) {
                
                // FTP workouts store targets as percentages: low 80 and high 100 with FTP 250 give
                // 90 * 250 / 100 = 225.
                currentPower = ( step.targetPowerLow + step.targetPowerHigh ) / 2 * GameController.manager.userInfo.FTP / 100;
                
            } else {
                
                currentPower = ( step.targetPowerLow + step.targetPowerHigh ) / 2.0f;
                
            }
            // The peak is taken before negative targets are clamped to zero.
            if ( currentPower > max_y ){ max_y = currentPower; }
            if ( currentPower < 0 ) { currentPower = 0; }
            // Each step adds a start point and an end point at the same power: steps of 60 s at
            // 150 and 30 s at 250 give (0,150), (60,150), (62,250), (90,250).
            currentTime += 1;
            result.Add(new Vector2(currentTime, currentPower ));

            accTime += step.duration;
            currentTime = accTime + 1;

            result.Add(new Vector2(accTime, currentPower ));

        }
        shouldChange = true;
        // A workout with no positive target falls back to 267 so the axis has a height.
        if (max_y < 0.5f ) {
            max_y = 267;
        }

        graph.xAxis.AxisMinValue = 0f;
        graph.xAxis.AxisMaxValue = max_x;
        graph.yAxis.AxisMinValue = 0f;
        graph.yAxis.AxisMaxValue = max_y * 1.2f;
        series_real.pointValues.Clear();

    }

    public void SetAxis(Workout w) {
        if (w.isFTP)
        {
            // With an axis maximum of 330 the threshold is 300: FTP 310 gives three groups up to
            // FTP, FTP 250 gives four up to 375, and FTP 150 gives five up to 300.
            if (GameController.manager.userInfo.FTP > graph.yAxis.AxisMaxValue / 1.1f)
            {
                //3 groups
                graph.groups.Clear();
                graph.groups.Add("0%");
                graph.groups.Add("50%");
                graph.groups.Add("100%");
                graph.yAxis.AxisMaxValue = GameController.manager.userInfo.FTP;
                graph.yAxis.LabelType = WMG_Axis.labelTypes.groups;
            }
            else  if ( GameController.manager.userInfo.FTP * 1.5f > graph.yAxis.AxisMaxValue / 1.1f ){
                //4 groups
                graph.groups.Clear();
                graph.groups.Add("0%");
                graph.groups.Add("50%");
                graph.groups.Add("100%");
                graph.groups.Add("150%");
                graph.yAxis.AxisMaxValue = GameController.manager.userInfo.FTP * 1.5f;
                graph.yAxis.LabelType = WMG_Axis.labelTypes.groups;
            }
            else
            {
                //5 groups
                graph.groups.Clear();
                graph.groups.Add("0%");
                graph.groups.Add("50%");
                graph.groups.Add("100%");
                graph.groups.Add("150%");
                graph.groups.Add("200%");
                graph.yAxis.AxisMaxValue = GameController.manager.userInfo.FTP * 2f;
                graph.yAxis.LabelType = WMG_Axis.labelTypes.groups;
            }
        }
        else {
            graph.yAxis.LabelType = WMG_Axis.labelTypes.ticks;
            graph.yAxis.AxisNumTicks = 4;

        }

    }

	// Use this for initialization
	void Start () {
        if (GameController.manager.inTrainingMode && enableAutoUpdatePlayer) {
            SetTargetData(GameController.manager.trainingMan.selectedWorkout);
        }
        
	}
	
	// Update is called once per frame
	void Update () {
        if (shouldChange && result != null) {
            series_target.pointValues.SetList(result);
            shouldChange = false;
        }
        // time starts at 10, so the first check passes on the first frame; it is reset before the
        // early returns, so a skipped sample waits another five seconds.
        time += Time.deltaTime;
        if ( time > 5 && enableAutoUpdatePlayer) {
            time = 0;
            var man = BikeManager.manager.trainingUIMan;
            if (man == null)
            {
                return;
            }
            MBike player = BikeManager.manager.GetPlayer();
            float currentDuration = man.CurrentDuration;
            if (currentDuration < 1)
            {
                return;
            }
            float currentPower = player.Power;
            // Samples are capped at 1.5 times the highest target.
            if (currentPower > max_y * 1.5f)
            {
                currentPower = max_y *1.5f;
            }
            series_real.pointValues.Add(new Vector2(currentDuration, currentPower ));
            // The first sample also adds a point at x = 0 with the same power, so the real line
            // starts at zero time.
            if ( last_duration < 0 ) {
                series_real.pointValues.Add(new Vector2(0, currentPower));
            }
            last_duration = currentDuration;
        }
	}
}
