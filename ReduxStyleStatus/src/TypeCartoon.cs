/*
 * Builds a short drop-in sequence that activates this object and moves it to bgImage's x, distance
 * units below bgImage's y.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.UI;

public class TypeCartoon : MonoBehaviour {

    
      public Image bgImage;

    public float distance = 40;
    float scaleTime = 0.2f;

    void Start()
    {

    }

    void ResetState()
    {
        this.gameObject.SetActive(true);
    }
	public Sequence CreateStartTween()
	{
        ResetState();

		var s = DOTween.Sequence();
        // The y is read when the sequence is built; with y at 100 and distance at 40, the target y
        // is 60.
        float originY = bgImage.transform.localPosition.y;
        s.PrependCallback(ResetState);

        s.Append(DOTween.To(() => this.transform.localPosition, x => this.transform.localPosition = x, 
            new Vector3(bgImage.transform.localPosition.x, originY - distance, 0), scaleTime))
           .SetEase(Ease.Linear);

        return s;
	}

    
}
