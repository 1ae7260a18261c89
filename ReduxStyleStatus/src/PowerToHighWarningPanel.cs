/*
 * Shows a warning with a progress bar that shrinks sideways from full width and hides the panel
 * when the bar runs out, or sooner when quitBtn is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerToHighWarningPanel : MonoBehaviour {
    public Image progressBar;
    private RectTransform progressBarT;
    public float last_time = 10f;
    public Button quitBtn;

    void Start()
    {
        if (quitBtn != null)
        {
            quitBtn.onClick.AddListener(() => { gameObject.SetActive(false); });
        }
    }

    void OnEnable()
    {
        if (progressBar != null)
        {
            progressBarT = this.progressBar.rectTransform;
            // Every enable starts the bar full again.
            progressBarT.localScale = new Vector3(1, 1, 1);
        }
    }

    void Update()
    {
        if(progressBar != null)
        {
            // Takes a tenth of the frame time off the scale each frame, so a full bar empties in
            // about 10 seconds.
            float tmp = Time.deltaTime / 10f;
            float tmp2 = progressBarT.localScale.x - tmp;
            if (tmp2 < 0)
            {
                gameObject.SetActive(false);
            }
            progressBarT.localScale = new Vector3(tmp2,1,1);
        }
    }

}
