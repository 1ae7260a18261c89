/*
 * Scrolls one line of rich text across a panel like a ticker. StartRolling writes a coloured title
 * before the content, places the text at the right edge and shows the panel. Update then moves the
 * text left by speed units per second until it has fully passed the left edge, and then hides the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class RollingPanel : MonoBehaviour {
    public Text child, titleT;
    public float width;
    float childWidth;
    public float speed = 3f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (isShowing) {
			child.rectTransform.anchoredPosition = new Vector2(child.rectTransform.anchoredPosition.x - Time.deltaTime * speed, 0);
            if (child.rectTransform.anchoredPosition.x < -childWidth) {
				EndRolling();
            }
		}
	}

    public bool isShowing = false;
    public void StartRolling(string title, string content)
	{
        child.text = "<color=#a2cdff>" + title + "</color>  " + content;
		child.rectTransform.anchoredPosition = new Vector2(width, 0);
		// The width is measured after the text is set, so the exit test at -childWidth waits until
		// the whole line has left.
		childWidth = child.preferredWidth;
		isShowing = true;
		gameObject.SetActive(true);
	}
	public void EndRolling()
	{
		gameObject.SetActive(false);
		isShowing = false;
	}
}
