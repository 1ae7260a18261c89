/*
 * Highlights a map button on the free riding page when it becomes the page's selectedBtn, which
 * hovering sets; each frame Update compares the selected button's MapShortcut with this one and
 * plays or resets the CardEffect only when the state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapShortcut : MonoBehaviour, IPointerEnterHandler
{

    public FreeRidingPageComponent parent;
    private CardEffect effect;
    private bool selected;

	// Use this for initialization
	void Start () {
        effect = GetComponent<CardEffect>();
	}

    // Update is called once per frame
    void Update()
    {

        // No selection keeps the current highlight.
        if (parent.selectedBtn == null)
            return;

        if (parent.selectedBtn.GetComponent<MapShortcut>() != this)
            if (selected)
            {
                selected = false;
                effect.Reset();
            }

        if (parent.selectedBtn.GetComponent<MapShortcut>() == this)
            if (!selected)
            {

                selected = true;
                effect.PlayEffect();
            }
    }

    public void SelectThisItem()
    {
        parent.selectedBtn = GetComponent<UnityEngine.UI.Button>();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        SelectThisItem();
    }
}
