/*
 * Implements the pointer-click callback with an empty body, so clicks on this object run no code.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BgClick : MonoBehaviour, IPointerClickHandler
{
	
	void Start () {
	
	}
	
	void Update () {
	
	}

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}
