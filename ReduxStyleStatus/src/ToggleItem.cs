/*
 * Tints a dropdown item's label while the pointer hovers over it. The label stays highlighted
 * while its text equals the dropdown's currently chosen option, and while highlighted, hover enter
 * and exit leave its colour alone.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

public class ToggleItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    Color selectedColor = Util.ColorFromString("#E4E6F5", 1.0f);
    Color normalColor = Util.ColorFromString("#ABAEB8", 1.0f);

    public Dropdown dropDown;

    Text showText;

    bool selected;

    // Start is called before the first frame update
    void Start() {
        // showText is found only here, so the pointer handlers and Update depend on Start having
        // run and on a Text existing among the children.
        showText = GetComponentInChildren<Text>();
    }

    public void OnPointerEnter(PointerEventData eventData) {

        if (selected) {
            return;
        }

        showText.color = selectedColor;
    }

    public void OnPointerExit(PointerEventData eventData) {

        if (selected) {
            return;
        }

        showText.color = normalColor;
    }


    // Update is called once per frame
    void Update() {

        // Selection is recomputed by comparing texts every frame, so any options sharing the
        // chosen option's text also count as chosen.
        if(dropDown.options[dropDown.value].text == showText.text && !selected) {
            selected = true;
            showText.color = selectedColor;
        }
        if(dropDown.options[dropDown.value].text != showText.text && selected) {
            selected = false;
            showText.color = normalColor;
        }
    }
}
