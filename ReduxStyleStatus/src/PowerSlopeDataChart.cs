/*
 * Plots target power and measured player power over time on axes of 0–600 by 0–1000. Every 5
 * seconds Update adds one point per series at the accumulated time. Once that time passes 600, the
 * chart scrolls instead of growing. The target series changes only while power training is on, and
 * flat runs shrink to their endpoints.
 */
using UnityEngine;
using System.Collections.Generic;

public class PowerSlopeDataChart : MonoBehaviour {

	public WMG_Axis_Graph graph;
	public WMG_Series series_target;
	public WMG_Series series_real;
	private float accumDuration = 0f;
	private float lastTargetPower = 0;
	private float time = 0.0f;


	[SerializeField]
	private bool enableAutoUpdatePlayer = true;


	private float nextIdx = -1f;
	private List<Vector2> result = new List<Vector2>();
	private bool isFirst = true;
	private float duration = 5f;
	// Use this for initialization
	void Start () {
		GameController.manager.TrainTargetPower = 200f;
		graph.xAxis.AxisMinValue = 0;
		graph.xAxis.AxisMaxValue = 600;
		graph.yAxis.AxisMinValue = 0;
		graph.yAxis.AxisMaxValue = 1000;
		series_real.pointValues.Clear ();
	}
	
	// Update is called once per frame
	void Update () {
		time += Time.deltaTime;
		// time counts seconds since the last sample and resets to 0 afterwards, so any time beyond
		// 5 s is dropped.
		if (time > duration && enableAutoUpdatePlayer) {
			if(result != null)
			{
				accumDuration += duration;
				if (isFirst) {
					isFirst = false;
					if (GameController.manager.inTrainingPower) {
						result.Add (new Vector2 (0, GameController.manager.TrainTargetPower));
					}
					series_real.pointValues.Add (new Vector2 (0, 0));

				}
				if (GameController.manager.inTrainingPower) {

					if (result.Count == 0) {
						result.Add (new Vector2 (0, GameController.manager.TrainTargetPower));
					}
					// Scrolling: every target point except the first moves 5 left. If the second
					// then lands on the first's x (both at 0, say), the first is removed and the
					// second is pinned to 0. The new point reuses the old last x.
					if (accumDuration > graph.xAxis.AxisMaxValue && result.Count >= 2) {
						float num = result [result.Count - 1].x;
						for (int i = result.Count - 1; i > 0; i--) {
							result [i] = new Vector2 (result [i].x - duration, result [i].y);
						} 

						if (Mathf.Approximately (result [1].x, result [0].x)) {
							result [1] = new Vector2 (0, result [1].y);
							result.RemoveAt (0);
						}
						result.Add (new Vector2 (num, GameController.manager.TrainTargetPower));
					} else {
						result.Add (new Vector2 (Mathf.Min (accumDuration, graph.xAxis.AxisMaxValue), GameController.manager.TrainTargetPower));
					}

					// When the newest and the third-newest points both equal the previous target,
					// the middle point lies on a flat line and is removed.
					if (result.Count >= 3) {
						if (result [result.Count - 1].y == lastTargetPower) {
							if (result [result.Count - 3].y == lastTargetPower) {
								result.RemoveAt (result.Count - 2);
							}
						}
					}
					series_target.pointValues.SetList (result);
				}
				lastTargetPower = GameController.manager.TrainTargetPower;
				MBike bike = BikeManager.manager.GetPlayer ();
					

				float tempPower = bike.Power;
				if (accumDuration > graph.xAxis.AxisMaxValue) {
					// Each real point takes its predecessor's x, the oldest is removed, and the
					// new reading takes the old last x, so the point count stays fixed.
					float num_temp = series_real.pointValues [series_real.pointValues.Count - 1].x;
					for (int i = series_real.pointValues.Count - 1; i > 0; i--) {
					
						series_real.pointValues [i] = new Vector2 (series_real.pointValues [i - 1].x, series_real.pointValues [i].y);
					}

					series_real.pointValues.RemoveAt (0);
					series_real.pointValues.Add (new Vector2 (num_temp, tempPower));
				} else {
					series_real.pointValues.Add (new Vector2 (accumDuration, tempPower));
				}
			}
 
			time = 0.0f;
		}

	}
}
