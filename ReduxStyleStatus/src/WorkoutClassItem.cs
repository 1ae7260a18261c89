/*
 * Shows a workout category's name as a list entry and highlights it while it is the item held in
 * the shared WorkoutContainer.selected field. A click stores the item in that field, and each
 * item's Update then swaps its own colors to match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class WorkoutClassItem : MonoBehaviour, IPointerClickHandler {

    Color normalColor = Utils.Util.ColorFromString("#00000000");
    Color selectColor = Utils.Util.ColorFromString("#FFD843FF");
    Color normalFontColor = Utils.Util.ColorFromString("#FFFFFFFF");
    Color selectFontColor = Utils.Util.ColorFromString("#000000FF");

    /// <summary>
    /// Records which color set is showing, so Update reassigns colors only when selection changes,
    /// not every frame.
    /// </summary>
    bool isSelect = false;
    public Image background;
    public Text nameText;
    public WorkoutCat curCat;


    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (WorkoutContainer.selected != this && isSelect)
        {
            isSelect = false;
            background.color = normalColor;
            nameText.color = normalFontColor;
        }
        if (WorkoutContainer.selected == this && !isSelect)
        {
            isSelect = true;
            background.color = selectColor;
            nameText.color = selectFontColor;
        }
    }

    /// <summary>
    /// Only fills the label. Selection and colors are left to Update.
    /// </summary>
    public void SetContent(WorkoutCat cat)
    {
        curCat = cat;
        nameText.text = cat.name;
    }

    public void OnPointerClick(PointerEventData data)
    {
        ClickSelf();
    }

    public void ClickSelf()
    {
        // Clicking the already selected item changes nothing.
        if (WorkoutContainer.selected != this)
        {
            WorkoutContainer.selected = this;
        }
    }
}
