/*
 * Builds DOTween sequences that fade a panel in while sliding it from 440 units to the right back
 * to its anchored spot, and that slide it back out to 440. Both offsets move by the same x, so the
 * rect shifts without resizing.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Linq;
using UnityEngine.UI;

public class SlideCartoon : MonoBehaviour {

    public CanvasGroup cg;

    public RectTransform rectTransfrom;

    static TweenCallback ash;

    float scaleTime = 0.5f;

    void ResetState()
    {
        cg.alpha = 0f;

        rectTransfrom.offsetMax = new Vector2(440, 0);
        rectTransfrom.offsetMin = new Vector2(440, 0);
    }
	public Sequence CreateStartTween()
	{
        // The reset runs now and again as the sequence's first callback, so the pose is reset
        // before the first frame and also whenever the sequence replays.
        ResetState();

		var s = DOTween.Sequence();
        s.PrependCallback(ResetState);

        // Join makes the two offset tweens run alongside the alpha tween over the same 0.5
        // seconds.
        s.Append(DOTween.To(() => cg.alpha, x => cg.alpha = x, 1f, scaleTime).SetEase(Ease.Linear))
        .Join(DOTween.To(() => rectTransfrom.offsetMax, x => rectTransfrom.offsetMax = x, new Vector2(0, 0), scaleTime).SetEase(Ease.Linear))
        .Join(DOTween.To(() => rectTransfrom.offsetMin, x => rectTransfrom.offsetMin = x, new Vector2(0, 0), scaleTime).SetEase(Ease.Linear))
        .AppendCallback(() => { Debug.Log("JUST FINISHEDDDDDD"); });
        return s;
	}
    public Sequence CreateEndTween()
    {
        var s = DOTween.Sequence();
        s.Append(DOTween.To(() => cg.alpha, x => cg.alpha = x, 1f, scaleTime).SetEase(Ease.Linear))
         .Join(DOTween.To(() => rectTransfrom.offsetMax, x => rectTransfrom.offsetMax = x, new Vector2(440, 0), scaleTime).SetEase(Ease.Linear))
         .Join(DOTween.To(() => rectTransfrom.offsetMin, x => rectTransfrom.offsetMin = x, new Vector2(440, 0), scaleTime).SetEase(Ease.Linear));
        return s;
    }


    // Use this for initialization
    void Start () {
	
	}
}
