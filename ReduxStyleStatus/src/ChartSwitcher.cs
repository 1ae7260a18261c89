/*
 * Runs a sliding tab carousel. Text slots show the previous, current and next labels. Left and
 * Right load the label for an extra slot at one edge and animate the row one slot over. When the
 * slide ends, ResetContent snaps the row back and rewrites the labels so the new current sits in
 * the middle. Only the content object matching current is active, and indices wrap around the
 * label array.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChartSwitcher : MonoBehaviour {

	public string[] labels;
	int current = 1;
	/// <summary>
	/// Kept at current minus one, so it can be -1; it is the label index shown in slot 1.
	/// </summary>
	int labelTextOffset;
	public GameObject[] contents;

	public I18NText[] texts;
	public float offsetUnit;
	RectTransform rect;
	bool isInit;

	bool isInAnim;
	float targetX;

	public Color act;
	public Color normal;

	void ResetContent() {
		for (int i = 1; i < texts.Length -1; i++) {
			int off = (i -1 + labelTextOffset);
			if(off < 0) off += labels.Length;
			else if(off >= labels.Length) off -= labels.Length;
			texts[i].key = labels[off];
			if(I18N.manager != null) {
                texts[i].Reset(I18N.manager);
            }
			
		}
		// The resting position is shifted left by one slot, so slot 0 sits off to the left, ready
		// to slide in.
		rect.anchoredPosition = new Vector2(-offsetUnit, rect.anchoredPosition.y);

		foreach (var item in contents)
		{
			item.SetActive(false);
		}
		contents[current].SetActive(true);
	}

	void OnEnable() 
	{
		if(!isInit)
		{
			HorizontalLayoutGroup layout = GetComponent<HorizontalLayoutGroup>();
			rect = GetComponent<RectTransform>();
			float spacing = layout.spacing;
			// The width of one of five equal slots plus one gap. For example, width 500 and
			// spacing 10 give (500 - 40) / 5 + 10 = 102.
			offsetUnit = (rect.sizeDelta.x - 4 * spacing) / 5 + spacing;

            
			isInit = true;
			
		}
		ResetContent();
		
	}

    // Use this for initialization
	void Start ()
	{
		
		
	}

    // Update is called once per frame
    void Update () 
	{
		if(isInAnim)
		{
			// Eases exponentially toward targetX and stops and resets once within 0.1 units. Left
			// and Right are ignored until then.
			float lastPos = Mathf.Lerp(rect.anchoredPosition.x, targetX, 7 * Time.deltaTime);
			rect.anchoredPosition = new Vector2(lastPos, rect.anchoredPosition.y);
			if(Mathf.Abs(lastPos - targetX) < 0.1f)
			{
				isInAnim = false;
				ResetContent();
			}
		}
	}

	public void Left() 
	{
		if(isInAnim)
		{
			return;
		}
		

		// Slot 0 gets current - 2, which becomes the left visible label once the row slides right.
		int texOff = labelTextOffset - 1;
		if(texOff < 0){texOff += labels.Length;}
		
		texts[0].key = labels[texOff];
		if(I18N.manager != null) texts[0].Reset(I18N.manager);

		current--;
		if(current < 0)
		{
			current += labels.Length;
		}
		labelTextOffset = current - 1;
		isInAnim = true;
		targetX = rect.anchoredPosition.x + offsetUnit;
	}

	public void Right() 
	{
		if(isInAnim)
		{
			return;
		}
		
		// Slot 4 gets current + 2, which becomes the right visible label once the row slides left.
		// One subtraction is enough to wrap it, since current is below the label count.
		int texOff = labelTextOffset + 3;
		if(texOff >= labels.Length){texOff -= labels.Length;}
		
		texts[4].key = labels[texOff];
		if(I18N.manager != null) texts[4].Reset(I18N.manager);


		current++;
		if(current >= labels.Length)
		{
			current -= labels.Length;
		}
		labelTextOffset = current - 1;
		isInAnim = true;
		targetX = rect.anchoredPosition.x - offsetUnit;
    }
}
