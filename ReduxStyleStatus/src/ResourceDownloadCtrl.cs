/*
 * Draws download progress as a 0–1 fraction on a fill bar. For example, 0.456 fills 45.6% of the
 * bar and prints "46%", either in its own label or appended to the detail text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceDownloadCtrl : MonoBehaviour
{
    public Text detail;

    public Image bar;
    
    public Text progressText;

    public void SetProgress(float progress, string main = "", string annotation = "")
    {
        bar.fillAmount = progress;
        detail.text = main + "  " + annotation;
        progressText.text = (progress * 100).ToString("0") + "%";
    }

    public void SetProgressMiddle(float progress, string main = "")
    {
        bar.fillAmount = progress;
        detail.text = main + "  (" + (progress * 100).ToString("0") + "%)";
    }
}
