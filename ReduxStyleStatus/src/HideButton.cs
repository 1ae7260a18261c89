/*
 * Fades a button's background and label every frame toward one of four color pairs, chosen by
 * isClick (selected or normal) and isShow (visible or transparent). HideSelf and ShowSelf only
 * flip isShow and let Update do the fading; ShowSelfImmediately first snaps to the normal visible
 * colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class HideButton : MonoBehaviour
{
	public bool isClick;
	public int index;
	public Image backgroundImage;
	public Text text;
	private bool isShow = true;
	public Color32 bgClickColor = new Color32(255, 132, 64, 255);
	public Color32 bgClickHideColor = new Color32(255, 132, 64, 0);
	public Color32 bgNormalColor = new Color32(78, 78, 78, 255);
	public Color32 bgNormalHideColor = new Color32(78, 78, 78, 0);
	public Color32 textClickColor = new Color32(255, 255, 255, 255);
	public Color32 textClickHideColor = new Color32(255, 255, 255, 0);
	public Color32 textNormalColor = new Color32(255, 255, 255, 255);
	public Color32 textNormalHideColor = new Color32(255, 255, 255, 0);
	public float smooth = 8;

	void Update()
	{
		if (isShow)
		{
			if (isClick)
			{
				// Lerp with t equal to deltaTime times smooth moves a fraction of the remaining
				// distance each frame. With smooth 8 at 60 frames per second, t is about 0.13, so
				// the color eases out toward the target. Color.Lerp clamps a t above 1 to the
				// target itself.
				backgroundImage.color = Color.Lerp(backgroundImage.color, bgClickColor, Time.deltaTime * smooth);
				text.color = Color.Lerp(text.color, textClickColor, Time.deltaTime * smooth);
			}
			else
			{
				backgroundImage.color = Color.Lerp(backgroundImage.color, bgNormalColor, Time.deltaTime * smooth);
				text.color = Color.Lerp(text.color, textNormalColor, Time.deltaTime * smooth);
			}
		}
		else
		{
			if (isClick)
			{
				backgroundImage.color = Color.Lerp(backgroundImage.color, bgClickHideColor, Time.deltaTime * smooth);
				text.color = Color.Lerp(text.color, textClickHideColor, Time.deltaTime * smooth);
			}
			else
			{
				backgroundImage.color = Color.Lerp(backgroundImage.color, bgNormalHideColor, Time.deltaTime * smooth);
				text.color = Color.Lerp(text.color, textNormalHideColor, Time.deltaTime * smooth);
			}
		}
	}

	public void HideSelf()
	{
		isShow = false;
	}

	public void ShowSelfImmediately()
	{
		// Snapping here avoids fading in from the transparent hidden colors.
		backgroundImage.color = bgNormalColor;
		text.color = textNormalColor;
		isShow = true;
	}

	public void ShowSelf()
	{
		isShow = true;
	}
}
