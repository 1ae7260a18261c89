/*
 * Builds an entrance sequence that fades the background canvas group in while filling the slider
 * image from empty to full over scaleTime seconds.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

[RequireComponent(typeof(CanvasGroup))]
public class TopCartoon : MonoBehaviour {

	public Image bgSlider;

    public CanvasGroup bgCanvas;

    public float scaleTime =1f;

    public float nextCartoonStartAt = 0.6f;

    void Start()
    {
       
    }

    void ResetState()
    {
        bgSlider.fillAmount = 0f;
        bgCanvas.alpha = 0f;
    }

	public Sequence CreateStartTween()
	{
        // Alpha and fill are reset to 0 now and again when the sequence starts, so each play
        // begins from empty.
        ResetState();

		var s = DOTween.Sequence();
        s.PrependCallback(ResetState);
        s.Append(DOTween.To(() => bgCanvas.alpha, x => bgCanvas.alpha = x, 1f, scaleTime).SetEase(Ease.Linear))
         .Join(DOTween.To(() => bgSlider.fillAmount, x => bgSlider.fillAmount = x, 1f, scaleTime).SetEase(Ease.Linear));


        return s;
	}

}
