/*
 * Dialog that SetWorkout fills with a workout's name, IF, TSS, riding time, intro and chart target
 * data. Its button deactivates the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkoutDetailDialog : MonoBehaviour {

	public Text title;
	public Text IFText;
	public Text TSSText;
	public Text RidingTimeText;
	public Text Content;
	public Button btn;
	public RealTimeChartSetter chart;

	// Use this for initialization
	void Start () {
		btn.onClick.AddListener (delegate() {
			this.gameObject.SetActive(false);
		});
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	public void SetWorkout(Workout w){
		title.text = w.name;
		IFText.text = w.IF.ToString();
		TSSText.text = w.TSS.ToString();
		// The cast truncates fractions. For example, 3725.9 becomes 3725 seconds, shown as
		// 01:02:05.
		uint seconds = (uint)w.duration;
		uint h = seconds / 3600; seconds %= 3600;
		uint m = seconds / 60; seconds %= 60;
		RidingTimeText.text = h.ToString ("00") + ":" + m.ToString ("00") + ":" + seconds.ToString ("00");
		Content.text = w.intro;

		chart.SetTargetData (w);
	}
}
