/*
 * Highlights a circle card whose selection is held in the parent page's selected field: hovering
 * makes this card the selection, and each frame the card compares itself with that field, playing
 * or resetting its CardEffect only when its own state flips.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CircleSelected : MonoBehaviour, IPointerEnterHandler {

    public CircleMatchPageComponent parent;
    private CardEffect effect;
    private bool selected;


	// Use this for initialization
	void Start () {
        effect = GetComponent<CardEffect>();
	}

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        SelectThisItem ();
    }

    // Update is called once per frame
    void Update()
    {
        if (parent.selected != this)
            if ( selected )
            {
                selected = false;
                effect.Reset();
            }

        if (parent.selected == this)
            if (!selected)
            {
                selected = true;
                effect.PlayEffect();

            }
    }


    public void SelectThisItem ()
    {
        parent.selected = this;
        // Playing here and setting the flag stops Update from playing the effect a second time.
        if (!selected)
            effect.PlayEffect();
        selected = true;
    }
}
