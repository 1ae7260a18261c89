/*
 * Colors the child Text with actCor while the item's Toggle is on and with norColor otherwise,
 * checked every frame. Start must find a Toggle on this object and a Text below it.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class DropdownHighlightSelf : MonoBehaviour {
    Toggle tog = null;
    Text text;

    public Color actCor = Util.ColorFromString("#ffd843");
    public Color norColor = Util.ColorFromString("#ffffff");

    // Use this for initialization
    void Start()
    {
        tog = GetComponent<Toggle>();
        text = GetComponentInChildren<Text> ();
    }

    // Update is called once per frame
    void Update()
    {
        if (tog.isOn)
            text.color = actCor;
        else
            text.color = norColor;
    }
}
