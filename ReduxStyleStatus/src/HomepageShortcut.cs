/*
 * Highlights a home page button when it becomes the page's selectedBtn, which hovering sets; each
 * frame the component compares the selected button's HomepageShortcut with itself and plays or
 * resets the CardEffect only when the state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HomepageShortcut : MonoBehaviour, IPointerEnterHandler
{

    public HomePageComponent parent;
    private CardEffect effect;

    public bool selected;

	// Use this for initialization
	void Start () {
        effect = GetComponent<CardEffect>();
	}

    // Update is called once per frame
    void Update()
    {
        // No selection leaves the current highlight untouched.
        if (parent.selectedBtn == null)
            return;

        if (parent.selectedBtn.GetComponent<HomepageShortcut>() != this)
            if (selected)
            {
                selected = false;
                // The effect is optional here: a button without a CardEffect still tracks its
                // selected flag.
                if (effect != null)
                {
                    effect.Reset();
                }
            }

        if (parent.selectedBtn.GetComponent<HomepageShortcut>() == this)
            if (!selected)
            {

                selected = true;
                if (effect != null)
                {
                    effect.PlayEffect();
                }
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
