/*
 * Animates a set of UI Text and Image elements on pointer hover and press. Start builds one
 * paused, reusable DOTween tween per element for each enabled effect (hover scale, press scale,
 * hover colour and press colour) and stores them in eight lists. The pointer handlers play those
 * tweens forward on enter or down, and backwards on exit or up. The shared isClick flag keeps
 * hover from changing while the pointer is held, and shouldPlay, toggled by StartEffect and
 * StopEffect, gates all four handlers.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System;
using UnityEngine;


/// <summary>
/// 公共按钮特效
/// </summary>
public class ItemEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Set by OnPointerDown and cleared by OnPointerUp; while true, enter and exit events are
	/// ignored, so the hover tweens do not move during a press.
	/// </summary>
	bool isClick = false;

	public Text[] allTextArr;
	public Image[] allImageArr;
	/// <summary>
	/// Target colour of the hover colour tweens, used for the images as well as the texts.
	/// </summary>
	public Color inTextColor;
	public Color clickTextColor;

	[Header("公共颜色变化曲线")]
	public AnimationCurve commonColorHoverCurve;
	public AnimationCurve commonColorClickCurve;
	[Header("公共放大变化曲线")]
	public AnimationCurve commonScaleHoverCurve;
	public AnimationCurve commonScaleClickCurve;
	/// <summary>
	/// These four flags decide at Start which tweens are built, and the handlers check them again;
	/// the font flags also drive the image tweens, which is what keeps texts and images in sync.
	/// </summary>
	[Header("是否播放动画 - 文字图片同步")]
	public bool showFontHoverTween;
	public bool showFontClickTween;
	public bool showFontColorHoverTween;
	public bool showFontColorClickTween;

	/// <summary>
	/// Start value of every colour tween, because their getters return this field rather than the
	/// element's current colour; StartEffect also restores it.
	/// </summary>
	public Color normalColor = Color.white;
	public Color selectedColor = Color.white;
	/// <summary>
	/// When false, all four pointer handlers return at once; StopEffect clears it and StartEffect
	/// sets it.
	/// </summary>
	public bool shouldPlay = true;

	/// <summary>
	/// Each list holds one tween per element, in array order, and stays empty when its flag was off
	/// at Start.
	/// </summary>
	List<Tween> fontHoverTweenList = new List<Tween>();
	List<Tween> fontClickTweenList = new List<Tween>();
	List<Tween> fontColorHoverTweenList = new List<Tween>();
	List<Tween> fontColorClickTweenList = new List<Tween>();

	List<Tween> imageHoverTweenList = new List<Tween>();
	List<Tween> imageClickTweenList = new List<Tween>();
	List<Tween> imageColorHoverTweenList = new List<Tween>();
	List<Tween> imageColorClickTweenList = new List<Tween>();

	/// <summary>
	/// Scale factors apply to x and y only; with the defaults, hover scales to (1.2, 1.2, 1) and
	/// press scales to (0.9, 0.9, 1).
	/// </summary>
	[Header("公共放大倍数参数")]
	public float fontScaleHoverParameter = 1.2f;
	public float fontScaleClickParameter = 0.9f;
	[Header("公共放大时间参数")]
	public float scaleHoverTime = 0.1f;
	public float scaleClickTime = 0.1f;

	/// <summary>
	/// Pointer events have no effect until this runs, since the handlers only iterate these lists;
	/// flags turned on later do not create tweens.
	/// </summary>
	void Start()
	{
		for (int i = 0; i < allTextArr.Length; i++)
		{
			Text text = allTextArr[i];
			#region 公共放大时间相关
			if (showFontHoverTween)
			{
				// Pause keeps the tween from starting on creation, and SetAutoKill(false) keeps it
				// alive after it completes, so PlayForward and PlayBackwards can reuse it on every
				// hover.
				var fScalAnim = DOTween.To(() => text.transform.localScale, x => text.transform.localScale = x, new Vector3(fontScaleHoverParameter, fontScaleHoverParameter, 1), scaleHoverTime).Pause().SetEase(commonScaleHoverCurve).SetAutoKill(false);
				fontHoverTweenList.Add(fScalAnim);
			}
			if (showFontClickTween)
			{
				var fScalAnimClick = DOTween.To(() => text.transform.localScale, x => text.transform.localScale = x, new Vector3(fontScaleClickParameter, fontScaleClickParameter, 1), scaleClickTime).Pause().SetEase(commonScaleClickCurve).SetAutoKill(false);
				fontClickTweenList.Add(fScalAnimClick);
			}
			#endregion
			#region 公共颜色时间相关
			if (showFontColorHoverTween)
			{
				// The getter returns normalColor, not text.color, so the tween always runs between
				// normalColor and inTextColor whatever the text's current colour is.
				var fScalAnimColor = DOTween.To(() => normalColor, x => text.color = x, inTextColor, scaleHoverTime).Pause().SetEase(commonColorHoverCurve).SetAutoKill(false);
				fontColorHoverTweenList.Add(fScalAnimColor);
			}
			if (showFontColorClickTween)
			{
				var fScalAnimClickColor = DOTween.To(() => normalColor, x => text.color = x, clickTextColor, scaleClickTime).Pause().SetEase(commonColorClickCurve).SetAutoKill(false);
				fontColorClickTweenList.Add(fScalAnimClickColor);
			}
			#endregion
		}

		for (int i = 0; i < allImageArr.Length; i++)
		{
			Image img = allImageArr[i];
			#region 公共放大时间相关
			if (showFontHoverTween)
			{
				var fScalAnim = DOTween.To(() => img.transform.localScale, x => img.transform.localScale = x, new Vector3(fontScaleHoverParameter, fontScaleHoverParameter, 1), scaleHoverTime).Pause().SetEase(commonScaleHoverCurve).SetAutoKill(false);
				imageHoverTweenList.Add(fScalAnim);
			}
			if (showFontClickTween)
			{
				var fScalAnimClick = DOTween.To(() => img.transform.localScale, x => img.transform.localScale = x, new Vector3(fontScaleClickParameter, fontScaleClickParameter, 1), scaleClickTime).Pause().SetEase(commonScaleClickCurve).SetAutoKill(false);
				imageClickTweenList.Add(fScalAnimClick);
			}
			#endregion
			#region 公共颜色时间相关
			if (showFontColorHoverTween)
			{
				var fScalAnimColor = DOTween.To(() => normalColor, x => img.color = x, inTextColor, scaleHoverTime).Pause().SetEase(commonColorHoverCurve).SetAutoKill(false);
				imageColorHoverTweenList.Add(fScalAnimColor);
			}
			if (showFontColorClickTween)
			{
				var fScalAnimClickColor = DOTween.To(() => normalColor, x => img.color = x, clickTextColor, scaleClickTime).Pause().SetEase(commonColorClickCurve).SetAutoKill(false);
				imageColorClickTweenList.Add(fScalAnimClickColor);
			}
			#endregion
		}
	}

	/// <summary>
	/// Re-enables the pointer effects and resets every element to normalColor; it does not rewind
	/// tweens left part-way or complete.
	/// </summary>
	public void StartEffect()
	{
		shouldPlay = true;
		for (int i = 0; i < allTextArr.Length; i++)
		{
			allTextArr[i].color = normalColor;
		}
		for (int i = 0; i < allImageArr.Length; i++)
		{
			allImageArr[i].color = normalColor;
		}
	}

	/// <summary>
	/// Disables the pointer effects and paints every element in selectedColor; tweens already
	/// running are not stopped here.
	/// </summary>
	public void StopEffect()
	{
		shouldPlay = false;
		for (int i = 0; i < allTextArr.Length; i++)
		{
			allTextArr[i].color = selectedColor;
		}
		for (int i = 0; i < allImageArr.Length; i++)
		{
			allImageArr[i].color = selectedColor;
		}
	}

	#region 鼠标进退
	/// <summary>
	/// Hover is skipped while pressed, so moving onto the element during a press does not start the
	/// hover tweens.
	/// </summary>
	public void OnPointerEnter(PointerEventData data)
	{
		print("OnPointerEnter");
		if (!shouldPlay) return;
		if (isClick) return;
		print("start play !!!!!");
        if (showFontHoverTween)
        {
			print("show font");
            for (int i = 0; i < fontHoverTweenList.Count; i++)
			{
				fontHoverTweenList[i].PlayForward();
			}
			for (int j = 0; j < imageHoverTweenList.Count; j++)
			{
				imageHoverTweenList[j].PlayForward();
			}
        }
        if (showFontColorHoverTween)
        {
			print("show font color!!!!!!!!" + fontColorHoverTweenList.Count);
            for (int i = 0; i < fontColorHoverTweenList.Count; i++)
            {
                fontColorHoverTweenList[i].PlayForward();
            }
			for (int j = 0; j < imageColorHoverTweenList.Count; j++)
			{
				imageColorHoverTweenList[j].PlayForward();
			}
		}
	}

	#endregion

	#region 鼠标按下抬起
	/// <summary>
	/// Press checks only shouldPlay, not isClick, and plays the click tweens forward from wherever
	/// they stand.
	/// </summary>
	public void OnPointerDown(PointerEventData data)
	{
		print("OnPointerDown");
		if (!shouldPlay) return;
		isClick = true;
		if (showFontClickTween)
		{
			for (int i = 0; i < fontClickTweenList.Count; i++)
			{
				fontClickTweenList[i].PlayForward();
			}
			for (int j = 0; j < imageClickTweenList.Count; j++)
			{
				imageClickTweenList[j].PlayForward();
			}
		}
		if (showFontColorClickTween)
		{
			for (int i = 0; i < fontColorClickTweenList.Count; i++)
			{
				fontColorClickTweenList[i].PlayForward();
			}
			for (int j = 0; j < imageColorClickTweenList.Count; j++)
			{
				imageColorClickTweenList[j].PlayForward();
			}

		}
	}

	public void OnPointerUp(PointerEventData data)
	{
		print("OnPointerUp");
		if (!shouldPlay) return;
		isClick = false;
		if (showFontClickTween)
		{
			for (int i = 0; i < fontClickTweenList.Count; i++)
			{
				fontClickTweenList[i].PlayBackwards();
			}
			for (int j = 0; j < imageClickTweenList.Count; j++)
			{
				imageClickTweenList[j].PlayBackwards();
			}
		}
		if (showFontColorClickTween)
		{
			for (int i = 0; i < fontColorClickTweenList.Count; i++)
			{
				fontColorClickTweenList[i].PlayBackwards();
			}
			for (int j = 0; j < imageColorClickTweenList.Count; j++)
			{
				imageColorClickTweenList[j].PlayBackwards();
			}

		}
	}

	/// <summary>
	/// An exit that arrives while pressed is ignored, so the hover tweens stay where they were
	/// until a later exit.
	/// </summary>
	public void OnPointerExit(PointerEventData data)
	{
		print("OnPointerExit");
		if (!shouldPlay) return;
		if (isClick) return;
		if (showFontHoverTween)
		{
			for (int i = 0; i < fontHoverTweenList.Count; i++)
			{
				fontHoverTweenList[i].PlayBackwards();
			}
			for (int j = 0; j < imageHoverTweenList.Count; j++)
			{
				imageHoverTweenList[j].PlayBackwards();
			}
		}
		if (showFontColorHoverTween)
		{
			for (int i = 0; i < fontColorHoverTweenList.Count; i++)
			{
				fontColorHoverTweenList[i].PlayBackwards();
			}
			for (int j = 0; j < imageColorHoverTweenList.Count; j++)
			{
				imageColorHoverTweenList[j].PlayBackwards();
			}
		}
	}
	#endregion
}
