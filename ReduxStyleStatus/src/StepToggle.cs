/*
 * Binds a toggle to a name, id and ToggleGroup. Each frame it sets the label color and the select
 * marker from the toggle's current state rather than from change events, so they follow changes
 * made by the group as well.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class StepToggle : MonoBehaviour
{
    public Toggle selfToggle;
    public int id;
    public Text showText;
    public GameObject select;
    public void SetContent(string name, int id, ToggleGroup group)
    {
        showText.text = name;
        this.id = id;
        selfToggle.group = group;
        selfToggle.onValueChanged.AddListener((bool isOn) =>
        {
        });
    }

    IEnumerator Resize()
    {
        yield return new WaitForEndOfFrame();
    }

    void Update()
    {
        showText.color = selfToggle.isOn ? Util.ColorFromString("#222222FF") : Util.ColorFromString("#EBEEF8");
        select.SetActiveFast(selfToggle.isOn);
    }
}
