/*
 * Draws a line of underscore characters over a UI Text by cloning that Text as a child and filling
 * the clone with enough "_" to match the original's preferred width. After the frame ends, the
 * clone is stretched over its parent and its top edge is raised according to type and Offset.
 * Setting ShowText replaces the text and redraws the line, and Start runs this once with the text
 * already present.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DeleteLine : MonoBehaviour
{
	private Text showText;

	private Text underline;

	public Type type = Type.MID;

	public int Offset;

	public string ShowText
	{
		set
		{
			// The Text is looked up here rather than in Start, so the setter also works when it is
			// called before Start.
			if (showText == null)
			{
				showText = GetComponent<Text>();
			}

			showText.text = value;
			CreateLine(showText);
		}
	}

	private void Start ()
    {
		ShowText = GetComponent<Text>().text;
	}

	public void CreateLine (Text text)
	{
		if(text == null)
		{
			return;
		}
		if(underline == null)
		{
			// The clone is made once and reused on later calls. Removing its copied DeleteLine
			// keeps the clone from carrying the line-drawing behaviour.
			underline = Instantiate(text);
			underline.raycastTarget = false;
			Destroy(underline.GetComponent<DeleteLine>());
			underline.name = "Underline";
            if (underline.transform.childCount > 0)
            {
                Debug.Log(underline.transform.childCount);
                Destroy(underline.transform.GetChild(0).gameObject);
            }
            
			// Passing false keeps the clone's local layout values instead of preserving its world
			// position.
			underline.transform.SetParent(text.transform, false);
			underline.horizontalOverflow = HorizontalWrapMode.Overflow;
			underline.verticalOverflow = VerticalWrapMode.Overflow;

        }
		// Positioning runs after the current frame ends, so it happens after the text below has
		// been set.
		StartCoroutine(SetLinePos(text, underline.rectTransform));
		underline.text = "_";

		float width = underline.preferredWidth;

		// For example, a preferred width of 100 with an underscore width of 8 gives 12.5, which
		// Mathf.Round turns into 12 underscores. The loop starts at 1 because one "_" is already
		// present.
		int lenth = (int) Mathf.Round(text.preferredWidth / width);
		for (int i = 1; i < lenth; i++)
		{
			underline.text += "_";
		}
	}

	IEnumerator SetLinePos(Text text, RectTransform rt)
	{
		yield return new WaitForEndOfFrame();
		rt.anchoredPosition3D = Vector3.zero;
		switch (type)
		{
			case Type.UP:
				// UP raises the top edge by twice the text height plus Offset, MID by one height
				// plus Offset, and BOTTOM by one height with Offset ignored.
				rt.offsetMax = new Vector2(0, text.preferredHeight * 2 + Offset);
				break;
			case Type.MID:
				rt.offsetMax = new Vector2(0, text.preferredHeight + Offset);
				break;
			case Type.BOTTOM:
				rt.offsetMax = new Vector2(0, text.preferredHeight);
				break;
		}
		// The anchors span the parent's whole rect, so offsetMax is measured from the parent's
		// top-right corner.
		rt.offsetMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.anchorMin = Vector2.zero;
	}

	public enum Type
	{
		UP, MID, BOTTOM
	}
}
