/*
 * Fades a canvas group in or out. The start sequence takes alpha from 0 to 1, and the end sequence
 * fades it to 0 and then deactivates the whole object.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;


[RequireComponent(typeof(CanvasGroup))]
public class WholeCartoon : MonoBehaviour {

    public CanvasGroup cg;

    public float scaleTime = 1f;

    public float nextCartoonStartAt = 0.6f;

    void ResetState()
    {
        cg.alpha = 0f;
    }

	public Sequence CreateStartTween()
	{
        ResetState();
		
		var s = DOTween.Sequence();

        s.PrependCallback(ResetState);

        s.Append(DOTween.To(() => cg.alpha, x => cg.alpha = x, 1f, scaleTime).SetEase(Ease.Linear));
        

        return s;
	}

    public Sequence CreateEndTween()
    {

        var s = DOTween.Sequence();
        s.Append(DOTween.To(() => cg.alpha, x => cg.alpha = x, 0f, scaleTime).SetEase(Ease.Linear));
        s.AppendCallback(() =>
        {
            // This runs after the fade and also stops any coroutines running on the object.
            this.gameObject.SetActive(false);

        });

        return s;
    }


}
