/*
 * Highlights a workout detail entry when it becomes the container's selectedDetail, which hovering
 * sets; each frame Update compares the selected entry's ClassDetailShortcut with this one and
 * plays or resets the CardEffect only when the state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClassDetailShortcut : MonoBehaviour , IPointerEnterHandler {


    public WorkoutContainer parent;
    private CardEffect effect;

    public bool selected;
    
	// Use this for initialization
	void Start () {
        effect = GetComponent<CardEffect>();
	}
    
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        SelectThisItem();
    }


	// Update is called once per frame
	void Update () {
        // With nothing selected the current highlight is left as it is rather than cleared.
        if (parent.selectedDetail == null)
            return;

        if (parent.selectedDetail.GetComponent<ClassDetailShortcut>() != this)
            if (selected)
            {
                selected = false;
                effect.Reset();

            }

        if (parent.selectedDetail.GetComponent<ClassDetailShortcut>() == this)
            if (!selected)
            {
                selected = true;
                effect.PlayEffect();
            }
    }

    public void SelectThisItem()
    {
        // Needs a WorkoutDetailItem on the same GameObject; the effect starts on the next Update,
        // not here.
        parent.selectedDetail = GetComponent<WorkoutDetailItem>();
    }

    public void Reset()
    {
        selected = false;
        effect.Reset();
    }
}
