/*
 * Registers for EventSystem pointer enter and exit callbacks on a UI element and holds inspector
 * references to texts, images, two colors and two background sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class MouseMoveOverChecker : MonoBehaviour , IPointerExitHandler,IPointerEnterHandler{
	public Text[] texts;
	public Image[] imgs;
	public Transform TextParent;
    public Color actColor;
    public Color normalColor;
    public Image background;
    public Sprite backAct;
    public Sprite backNormal;

    public void OnPointerEnter(PointerEventData eventData)
    {
        
    }
    public void OnPointerExit(PointerEventData eventData)
    {
       
    }

    void Start () {
	}

	
	void Update () {
	}
}
