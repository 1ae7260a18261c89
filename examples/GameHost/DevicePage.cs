// The device page's scene data (examples/GameHost): what the scene file holds for DeviceUICtrl besides references.
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        /// <summary>The search-row template the scan list clones (a prefab: inactive), with the three signal-bar images
        /// SearchItem colours (blank art); its other references are filled as a scene file would.</summary>
        static void PlaceDevicePage(DeviceUICtrl device)
        {
            GameObject row = Child(device.gameObject, "SearchItem", typeof(SearchItem));
            row.SetActive(false);
            SearchItem item = row.GetComponent<SearchItem>();
            item.BlueTooth = new Image[3];
            for (int i = 0; i < item.BlueTooth.Length; i++)
                item.BlueTooth[i] = Child(row, "BlueTooth" + i, typeof(Image)).GetComponent<Image>();
            device.itemPrefab = item;
        }
    }
}
