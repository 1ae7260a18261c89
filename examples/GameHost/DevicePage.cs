// The device page's scene data (examples/GameHost): what the scene file holds for DeviceUICtrl besides references.
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        /// <summary>The templates the page clones, kept under an inactive holder as prefabs are: the device-type item and
        /// the search row (itself inactive; the list activates each row), with the three signal-bar images SearchItem
        /// colours (blank art). The power-source panel's three buttons (Fec, Power, Speed). Other references are filled
        /// as a scene file would.</summary>
        static void PlaceDevicePage(DeviceUICtrl device)
        {
            GameObject prefabs = Prefabs(device.gameObject);
            device.DeviceTypeItem.transform.SetParent(prefabs.transform, false);
            // the reading shows and hides with its panel, after the type's name (the button's label)
            device.DeviceTypeItem.DeviceTypeText = Child(device.DeviceTypeItem.gameObject, "DeviceTypeText", typeof(Text)).GetComponent<Text>();
            device.DeviceTypeItem.dataShowObj = Child(device.DeviceTypeItem.gameObject, "dataShowObj");
            device.DeviceTypeItem.dataShowText = Child(device.DeviceTypeItem.dataShowObj, "dataShowText", typeof(Text)).GetComponent<Text>();
            GameObject row = Child(prefabs, "SearchItem", typeof(SearchItem));
            row.SetActive(false);
            SearchItem item = row.GetComponent<SearchItem>();
            item.BlueTooth = new Image[3];
            for (int i = 0; i < item.BlueTooth.Length; i++)
                item.BlueTooth[i] = Child(row, "BlueTooth" + i, typeof(Image)).GetComponent<Image>();
            device.itemPrefab = item;
            device.defaultPanel = Child(device.gameObject, "defaultPanel");
            device.selectDeviceBtns = new Button[3];
            for (int i = 0; i < device.selectDeviceBtns.Length; i++)
                device.selectDeviceBtns[i] = Child(device.defaultPanel, "selectDeviceBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
        }
    }
}
