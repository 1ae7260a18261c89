using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Category name entry; clicks currently do nothing.
/// </summary>
public class CustomCatNameItem : MonoBehaviour , IPointerClickHandler
{
	public Text nameT;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData){
		
	}
}
