/*
 * Drives one row of a training step list, showing its name, its duration and a progress bar. The
 * bar is filled by scaling progressRect along x between 0 and 1, and the icon shows only while the
 * step is ongoing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainingGoingItem : MonoBehaviour {
    public Text durationText;
    public Text typeText;
    public Text UnitText;

    public LayoutElement element;
    public Transform progressRect;

    public Image ongoingIcon;

    public void Init(float duration, string name)
    {
        float duration_min = duration / 60;
        typeText.text = name;
        // Only durations over 60 seconds switch to minutes: 130 gives 2.17, shown as "2" MIN,
        // while exactly 60 stays "60" SEC.
        if (duration_min > 1)
        {
            durationText.text = (duration / 60).ToString("0");
            UnitText.text = "MIN";
        }
        else
        {
            durationText.text = duration.ToString("0");
            UnitText.text = "SEC";
        }
    }

    public void SetFinished()
    {
        progressRect.localScale = new Vector3(1, 1, 1);
        ongoingIcon.gameObject.SetActive(false);
    }

    public void SetUnfinished()
    {
        progressRect.localScale = new Vector3(0, 1, 1);
        ongoingIcon.gameObject.SetActive(false);
    }

    public void SetOngoing(float progress)
    {
        // Progress is clamped, so 1.3 fills the bar completely and a negative value empties it.
        progressRect.localScale = new Vector3(Mathf.Clamp01(progress), 1, 1);
        ongoingIcon.gameObject.SetActive(true);
    }

    void Start()
    {

    }


    void Update()
    {

    }
}
