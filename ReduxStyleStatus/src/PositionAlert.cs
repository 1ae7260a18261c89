/*
 * Scrolling banner that slides a line of text from right to left across its own width at a given
 * speed in pixels per second, then clears the text and hides itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
/// <summary>
/// Position alert.
/// </summary>
public class PositionAlert : MonoBehaviour
{

    public Text desText;
    private float startWidth;
    private RectTransform desTransform;

    // Use this for initialization
    void Start()
    {
        startWidth = GetComponent<RectTransform>().sizeDelta.x;
        desTransform = desText.GetComponent<RectTransform>();
    }
    /// <summary>
    /// 显示
    /// </summary>
    /// <param name="str"></param>
    public void ShowWithText(string str, float speed=100f)
    {
        this.gameObject.SetActive(true);
        desText.text = str;
        StartCoroutine("PlaySlideTween", speed);

    }

    IEnumerator PlaySlideTween(float speed)
    {
        // Waits until the end of the frame so preferredWidth reflects the new text.
        yield return new WaitForEndOfFrame();
        Vector2 endPos = new Vector3(-desText.preferredWidth - 10f, 0);
        // The distance covers the text width plus the banner width plus 20 px of margin; for
        // example, 300 px of text in a 500 px banner at speed 100 takes (300 + 500 + 20) / 100 =
        // 8.2 s.
        float time = (desText.preferredWidth + startWidth + 20f) / speed;
        DOTween.To(() => desTransform.anchoredPosition, x => desTransform.anchoredPosition = x, endPos, time).SetEase(Ease.Linear).OnComplete(()=> {
            desText.text = "";
            // Puts the text back just past the right edge, ready for the next slide.
            desTransform.anchoredPosition = new Vector3(startWidth + 10f, 0, 0);
            this.gameObject.SetActive(false);
        });
    }

}
