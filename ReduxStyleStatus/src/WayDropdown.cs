/*
 * Sets a title label and replaces all of a Unity Dropdown's options with the given strings, in
 * list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WayDropdown : MonoBehaviour
{
    public Text titleText;
    public Dropdown dropDown;

    public void SetContent(string title, List<string> items)
    {
        titleText.text = title;
        dropDown.ClearOptions();
        dropDown.AddOptions(items);

    }
}
