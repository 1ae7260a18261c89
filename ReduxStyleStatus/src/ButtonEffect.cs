/*
 * Drives hover and press feedback for a Button: background scale and color, and child text scale
 * and color, each switched on or off separately. Start fetches the Image and Text only when an
 * option that needs them is on, and builds paused tweens that can be replayed. Enter and down play
 * tweens forward; exit and up play them backward. Every handler is gated by shouldPlay and the
 * button's interactable state, while ishover and isClick decide which scale tween runs on release
 * or exit.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    ///  点击公用
    /// </summary>
    [Header("时间设置(PS:font Image 相同变化时间)")]
    public float scaleHoverTime = 0.1f;
    public float scaleClickTime = 0.1f;
    [Header("背景变化")]
    public float scaleHoverParameter = 1.2f;
    public float scaleClickParameter = 0.9f;
    public float fontScaleHoverParameter = 1.2f;
    public float fontScaleClickParameter = 0.9f;
    /// <summary>
    /// The background hover tween goes from 1 to scaleHoverParameter. The click tween goes from the
    /// hover scale to scaleClickParameter, and the reset tween goes from the hover scale back to 1.
    /// </summary>
    private Tween scaleHoverTween, scaleClickTween, scaleClickResetTween;
    public Color inColor;
    public Color clickColor;
    private Tween colorHoverTween, colorClickTween;
    private Tween fontHoverTween, fontClickTween;
    private Tween fontColorHoverTween, fontColorClickTween;
    public AnimationCurve colorHoverCurve, colorClickCurve;
    private bool isClick;
    private Image bgImage;
    private Text text;
    private Button selfButton;

    public bool showScaleHoverTween = false;
    public bool showScaleClickTween = false;
    public bool showColorHoverTween = false;
    public bool showColorClickTween = false;
    [Header("文字变化")]
    public Color inTextColor;
    public Color clickTextColor;
    public AnimationCurve fontColorHoverCurve, fontColorClickCurve;
    public bool showFontHoverTween = false;
    public bool showFontClickTween = false;
    public bool showFontColorHoverTween = false;
    public bool showFontColorClickTween = false;
    [Header("公共放大曲线")]
    public AnimationCurve commonScaleHoverCurve, commonScaleClickCurve;

    /// <summary>
    /// Set by StartEffect and StopEffect; while it is false, every pointer handler returns before
    /// touching the tweens or the flags.
    /// </summary>
    private bool shouldPlay = true;
    private bool ishover;

    void Start()
    {
        // bgImage is fetched only here, and the background tween lambdas dereference it, so those
        // options expect an Image on this same object.
        if (!showScaleHoverTween && !showScaleClickTween && !showColorHoverTween && !showColorClickTween)
        {
            //do nothing
        }
        else
        {
            bgImage = gameObject.GetComponent<Image>();
        }
        if (!showFontHoverTween && !showFontClickTween && !showFontColorHoverTween && !showFontColorClickTween)
        {
            //do nothing
        }
        else
        {
            // The font tweens use the first Text component found on this object or its children.
            text = gameObject.GetComponentInChildren<Text>();
        }
        // Every pointer handler reads interactable, so this object needs a Button.
        selfButton = gameObject.GetComponent<Button>();
        if (showScaleHoverTween)
        {
            // The getter returns a fixed Vector3.one rather than the current scale, so each replay
            // starts from scale 1.
            scaleHoverTween = DOTween.To(() => Vector3.one, x => bgImage.transform.localScale = x, new Vector3(scaleHoverParameter, scaleHoverParameter, 1), scaleHoverTime);
            scaleHoverTween.Pause();
            scaleHoverTween.SetEase(commonScaleHoverCurve);
            scaleHoverTween.SetAutoKill(false);
        }

        if (showScaleClickTween)
        {
            // The press tween starts from the hover scale, for example 1.2 shrinking to 0.9.
            scaleClickTween = DOTween.To(() => new Vector3(scaleHoverParameter, scaleHoverParameter, 1), x => bgImage.transform.localScale = x, new Vector3(scaleClickParameter, scaleClickParameter, 1), scaleClickTime);
            scaleClickTween.Pause();
            scaleClickTween.SetEase(commonScaleClickCurve);
            scaleClickTween.SetAutoKill(false);

            // The reset tween runs from the hover scale back to 1. OnPointerUp uses it when the
            // pointer is released outside the button.
            scaleClickResetTween = DOTween.To(() => new Vector3(scaleHoverParameter, scaleHoverParameter, 1), x => bgImage.transform.localScale = x, Vector3.one, scaleClickTime);
            scaleClickResetTween.Pause();
            scaleClickResetTween.SetEase(commonScaleClickCurve);
            scaleClickResetTween.SetAutoKill(false);
        }

        if (showColorHoverTween)
        {
            // Hover tweens take scaleHoverTime and click tweens take scaleClickTime, for both the
            // background and the font.
            colorHoverTween = DOTween.To(() => bgImage.color, x => bgImage.color = x, inColor, scaleHoverTime);
            colorHoverTween.Pause();
            colorHoverTween.SetEase(colorHoverCurve);
            colorHoverTween.SetAutoKill(false);
        }

        if (showColorClickTween)
        {
            colorClickTween = DOTween.To(() => bgImage.color, x => bgImage.color = x, clickColor, scaleClickTime);
            colorClickTween.Pause();
            colorClickTween.SetEase(colorClickCurve);
            colorClickTween.SetAutoKill(false);
        }

        if (showFontHoverTween)
        {
            fontHoverTween = DOTween.To(() => text.transform.localScale, x => text.transform.localScale = x, new Vector3(fontScaleHoverParameter, fontScaleHoverParameter, 1), scaleHoverTime);
            fontHoverTween.Pause();
            fontHoverTween.SetEase(commonScaleHoverCurve);
            fontHoverTween.SetAutoKill(false);
        }

        if (showFontClickTween)
        {
            fontClickTween = DOTween.To(() => text.transform.localScale, x => text.transform.localScale = x, new Vector3(fontScaleClickParameter, fontScaleClickParameter, 1), scaleClickTime);
            fontClickTween.Pause();
            fontClickTween.SetEase(commonScaleClickCurve);
            fontClickTween.SetAutoKill(false);
        }

        if (showFontColorHoverTween)
        {
            fontColorHoverTween = DOTween.To(() => text.color, x => text.color = x, inTextColor, scaleHoverTime);
            fontColorHoverTween.Pause();
            fontColorHoverTween.SetEase(fontColorHoverCurve);
            fontColorHoverTween.SetAutoKill(false);
        }

        if (showFontColorClickTween)
        {
            fontColorClickTween = DOTween.To(() => text.color, x => text.color = x, clickTextColor, scaleClickTime);
            fontColorClickTween.Pause();
            fontColorClickTween.SetEase(fontColorClickCurve);
            fontColorClickTween.SetAutoKill(false);
        }
    }

    /// <summary>
    /// Only re-enables the handlers; any tween already in progress keeps running.
    /// </summary>
    public void StartEffect()
    {
        shouldPlay = true;
    }

    /// <summary>
    /// Only blocks future handlers; tweens are neither rewound nor stopped.
    /// </summary>
    public void StopEffect()
    {
        shouldPlay = false;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (!shouldPlay)
            return;
        if (!selfButton.interactable)
            return;
        ishover = true;
        if (showScaleHoverTween)
        {
            // Restart rewinds the tween to scale 1 and plays it. PlayForward then makes sure it
            // runs forward even if a previous exit had reversed it.
            scaleHoverTween.Restart(true);
            scaleHoverTween.PlayForward();
        }

        if (showColorHoverTween)
            colorHoverTween.PlayForward();

        if (showFontHoverTween)
            fontHoverTween.PlayForward();

        if (showFontColorHoverTween)
            fontColorHoverTween.PlayForward();
    }

    /// <summary>
    /// Clicks add no visual effect; press and release supply the feedback.
    /// </summary>
    public void OnPointerClick(PointerEventData data)
    {

    }

    public void OnPointerDown(PointerEventData data)
    {
        if (!shouldPlay)
            return;
        if (!selfButton.interactable)
            return;
        isClick = true;
        if (showScaleClickTween)
        {
            // Each press replays the shrink from the hover scale.
            scaleClickTween.Restart(true);
            scaleClickTween.PlayForward();
        }

        if (showColorClickTween)
            colorClickTween.PlayForward();

        if (showFontClickTween)
            fontClickTween.PlayForward();
        if (showFontColorClickTween)
            fontColorClickTween.PlayForward();
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (!shouldPlay)
            return;
        if (!selfButton.interactable)
            return;
        isClick = false;
        if (showScaleClickTween)
        {
            // If the pointer is still over the button, the press reverses back to hover scale.
            // Otherwise the pointer left during the press, so the reset tween takes the scale back
            // to 1.
            if (ishover)
                scaleClickTween.PlayBackwards();
            else
            {
                scaleClickResetTween.Restart(true);
                scaleClickResetTween.PlayForward();
            }
        }

        if (showColorClickTween)
            colorClickTween.PlayBackwards();
        if (showFontClickTween)
            fontClickTween.PlayBackwards();
        if (showFontColorClickTween)
            fontColorClickTween.PlayBackwards();
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (!shouldPlay)
            return;
        if (!selfButton.interactable)
            return;
        ishover = false;
        // During a press, exit leaves the scale to OnPointerUp, which sees ishover as false and
        // runs the reset.
        if (showScaleHoverTween && !isClick)
            scaleHoverTween.PlayBackwards();
        if (showColorHoverTween)
            colorHoverTween.PlayBackwards();
        if (showFontHoverTween)
            fontHoverTween.PlayBackwards();
        if (showFontColorHoverTween)
            fontColorHoverTween.PlayBackwards();
    }
}
