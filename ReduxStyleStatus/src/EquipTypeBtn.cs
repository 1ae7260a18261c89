/*
 * highLight(true) shows bg, turns the icon and label white, and hides line1 and line2.
 * highLight(false) reverses each of these.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipTypeBtn : MonoBehaviour
{
    public Image bg;
    public Image icon;
    public Text typeText;

    public Image line1;
    public Image line2;
    public void highLight(bool isOn=true)
    {
        bg.gameObject.SetActive(isOn);
        icon.color = isOn?Color.white:Color.black;
        typeText.color = isOn?Color.white:Color.black;
        line1.gameObject.SetActive(!isOn);
        line2.gameObject.SetActive(!isOn);
    }
}
