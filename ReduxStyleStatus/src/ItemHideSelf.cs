/*
 * Hides this dropdown item when its text is the localized name of the device filter already
 * selected (index 0 all, 1 speed, 2 power). It also hides the item's bottom line for the listed
 * pairs of selected index and item text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemHideSelf : MonoBehaviour
{
    public Dropdown deviceDropdown;

    public Text showText;

    public Image bottomLine;

    void Update()
    {
        if (deviceDropdown.value == 0 && showText.text == I18N.manager.GetText("AllDeviceDropDown"))
        {
            // Once the object is inactive its Update stops running, so the item shows again only
            // if something else activates it.
            gameObject.SetActive(false);
        }
        else if (deviceDropdown.value == 1 && showText.text == I18N.manager.GetText("SpeedDeviceDropDown"))
        {
            gameObject.SetActive(false);
        }
        else if (deviceDropdown.value == 2 && showText.text == I18N.manager.GetText("PowerDeviceDropDown"))
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }

        // bottomLine is optional, and the line rules are skipped without it.
        if (bottomLine == null)
        {
            return;
        }

        //底部的
        if (deviceDropdown.value == 0 && showText.text == I18N.manager.GetText("PowerDeviceDropDown"))
        {
            bottomLine.enabled = false;
        }
        else if (deviceDropdown.value == 1 && showText.text == I18N.manager.GetText("PowerDeviceDropDown"))
        {
            bottomLine.enabled = false;
        }
        else if (deviceDropdown.value == 2 && showText.text == I18N.manager.GetText("SpeedDeviceDropDown"))
        {
            bottomLine.enabled = false;
        }
        else
        {
            bottomLine.enabled = true;
        }
    }

}
