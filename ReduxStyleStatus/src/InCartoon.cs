/*
 * Supplies fade-and-slide tweens for a UI element, 0.2 s each. CreateStartTween fades it in while
 * moving it down 40 units into place, and CreateEndTween fades it out while moving it 2000 units
 * left. Callers chain the returned sequences.
 */
using UnityEngine;
using DG.Tweening;

public class InCartoon : MonoBehaviour
{

    public CanvasGroup cg;
    public RectTransform rectTransfrom;
    float scaleTime = 0.2f;

    //恢复所有参数
    void ResetState()
    {
        // Both vertical offsets are set to 40 together, so the rect moves up by 40 without
        // changing height.
        cg.alpha = 0f;
        rectTransfrom.offsetMax = new Vector2(rectTransfrom.offsetMax.x, 40);
        rectTransfrom.offsetMin = new Vector2(rectTransfrom.offsetMin.x, 40);
    }

    public Sequence CreateStartTween()
    {
        // Reset runs now and again when the sequence starts. This keeps the element hidden and
        // raised while the sequence waits behind earlier tweens in a parent sequence.
        ResetState();
        Sequence seq = DOTween.Sequence();
        seq.PrependCallback(() =>
        {
            ResetState();
        }).Append(
            DOTween.To(() => { return cg.alpha; },
                       x => { cg.alpha = x; }, 1.0f, scaleTime).SetEase<Tween>(Ease.Linear))
                       .Join(DOTween.To(() => { return rectTransfrom.offsetMax; },
                                       x => { rectTransfrom.offsetMax = x; }, new Vector2(rectTransfrom.offsetMax.x, 0), scaleTime).SetEase<Tween>(Ease.Linear))
                       .Join(DOTween.To(() => { return rectTransfrom.offsetMin; },
                                       x => { rectTransfrom.offsetMin = x; }, new Vector2(rectTransfrom.offsetMin.x, 0), scaleTime).SetEase<Tween>(Ease.Linear));

        return seq;
    }

    public Sequence CreateEndTween()
    {
        Sequence seq = DOTween.Sequence();
        // Both horizontal offsets end at -2000 and both vertical offsets at 0, over the same 0.2 s
        // as the fade.
        seq.Append(
            DOTween.To(() => { return cg.alpha; },
                       x => { cg.alpha = x; }, 0, scaleTime).SetEase<Tween>(Ease.Linear))
                       .Join(DOTween.To(() => { return rectTransfrom.offsetMax; },
                                       x => { rectTransfrom.offsetMax = x; }, new Vector2(-2000f, 0), scaleTime).SetEase<Tween>(Ease.Linear))
                       .Join(DOTween.To(() => { return rectTransfrom.offsetMin; },
                                       x => { rectTransfrom.offsetMin = x; }, new Vector2(-2000f, 0f), scaleTime).SetEase<Tween>(Ease.Linear));
        return seq;
    }

    public Sequence AppendSeq(Sequence seq1, Sequence seq2)
    {
        // Returns seq1 so calls can be chained; seq2 then plays after seq1's existing content.
        seq1.Append(seq2);
        return seq1;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
