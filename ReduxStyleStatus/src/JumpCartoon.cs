/*
 * Makes a text pulse while shown: it grows to 1.2 scale and shrinks back to 1, and each tween
 * restarts the other on completion. The loop runs until Hide pauses both and restores the normal
 * color and unit scale.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class JumpCartoon : MonoBehaviour
{
    Tween scaleBigTween;
    Tween scaleSmallTween;
    public Text selfText;
    public Color32 jumpColor, normalColor;
    bool isShow;
    bool isInit;
    public float scaleTime = 1f;
    public float rate = 0.6f;
    Ease bigEase = Ease.InSine;
    Ease smallEase = Ease.OutSine;
    void Start()
    {

    }

    void scaleBigFinish()
    {
        scaleSmallTween.Restart(true);
        scaleSmallTween.PlayForward();
        print("scaleBigFinish");
    }
    void scaleSmallFinish()
    {
        scaleBigTween.Restart(true);
        scaleBigTween.PlayForward();
        print("scaleSmallFinish");

        scaleSmallTween.SetEase<Tween>(smallEase);
        scaleBigTween.SetEase<Tween>(bigEase);
    }
    public void Show()
    {
        if (isShow)
            return;
        isShow = true;
        if (!isInit)
        {
            // The tweens are built once and kept with auto-kill off, so their durations use
            // scaleTime and rate as they stand at the first Show. With the defaults 1 and 0.6,
            // growing takes 0.6 s and shrinking 0.4 s, one pulse per second.
            scaleBigTween = DOTween.To(() => { return selfText.transform.localScale; }, x => { selfText.transform.localScale = x; }, new Vector3(1.2f, 1.2f, 1.2f), scaleTime * rate);
            scaleBigTween.Pause<Tween>();
            scaleBigTween.SetEase<Tween>(bigEase);
            scaleBigTween.SetAutoKill<Tween>(false);
            scaleBigTween.OnComplete<Tween>(scaleBigFinish);
            scaleSmallTween = DOTween.To(() => { return selfText.transform.localScale; }, x => { selfText.transform.localScale = x; }, new Vector3(1f, 1f, 1f), scaleTime * (1f - rate));
            scaleSmallTween.Pause<Tween>();
            scaleSmallTween.SetEase<Tween>(smallEase);
            scaleSmallTween.SetAutoKill<Tween>(false);
            scaleSmallTween.OnComplete<Tween>(scaleSmallFinish);
            isInit = true;
        }
        scaleBigTween.Restart(true);
        scaleBigTween.PlayForward();
        selfText.color = jumpColor;
    }

    public void Hide()
    {
        if (!isShow)
            return;

        isShow = false;
        // Pausing both stops the loop, since the completion callbacks no longer fire.
        scaleBigTween.Pause<Tween>();
        scaleSmallTween.Pause<Tween>();
        selfText.color = normalColor;
        selfText.transform.localScale = Vector3.one;
    }
}
