/*
 * One selectable device row. SetContent shows the DeviceTypeInfo's name and setting level, keeps
 * the info for later reads, and joins the toggle to the given group. Start hooks IsSelected to the
 * toggle's value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceTypeItem : MonoBehaviour
{
    public Text lable;
    public Text setting;
    public Toggle hardwareNameToggle;
    public Sprite[] sprites;
    public DeviceTypeInfo info;
    public Image toggleClickBg;
    // Use this for initialization
    void Start ()
    {
        hardwareNameToggle.onValueChanged.AddListener(IsSelected);
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void SetContent(DeviceTypeInfo d, ToggleGroup group)
    {
        // With a shared group, checking this toggle unchecks the other rows' toggles. A null group
        // leaves it independent.
        hardwareNameToggle.group = group;
        lable.text = d.deviceName;
        // The level is appended with no separator; for example, level 3 shows "User Setting3".
        setting.text = "User Setting" + d.userSettingLevel;
        info = d;
    }

    string[] colors = new string[]
    {
        "#999999",
        "#FFD836"
    };
    public void IsSelected(bool value)
    {
    }
}
