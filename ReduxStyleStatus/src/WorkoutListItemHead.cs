/*
 * Forwards pointer-enter events to the onEnter callback, which WorkoutListItem assigns. Nothing
 * happens if no callback is set, and pointer exit is ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class WorkoutListItemHead : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void WorkoutListItemHeadFunc();

    public WorkoutListItemHeadFunc onEnter;
    // Use this for initialization
    void Start()
    {
       
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (onEnter != null)
        {
            onEnter();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}
