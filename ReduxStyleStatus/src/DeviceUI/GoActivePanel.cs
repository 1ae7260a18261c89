/*
 * Shows a notice that a device is not activated. The display name is "brand name" when BLEBridge
 * knows a brand for the model number; otherwise BLEBridge builds the name from the device name and
 * the current search type.
 */
using System;
using UnityEngine;
using Utils;
using UnityEngine.UI;

namespace DeviceUI
{
    public class GoActivePanel : MonoBehaviour
    {
        public Text _DeviceText;
        public Button _CloseBtn;

        public void SetContent(int currentSearchType, int model, string deviceName, Action closeListener)
        {
            string brand = BLEBridge.manager.GetBrandByModelNum(model);
            if (brand != "")
            {
                deviceName = brand + " " + deviceName;
            }
            else
            {
                deviceName = BLEBridge.manager.GetNameByDeviceType(deviceName, (DeviceType) currentSearchType);
            }

            gameObject.SetActiveFast(true);
            _DeviceText.text = string.Format(I18N.manager.GetText("UnActiveDevice"), deviceName);
            // Old listeners are removed first so repeated SetContent calls do not stack callbacks.
            // On click the panel hides before closeListener runs.
            _CloseBtn.onClick.RemoveAllListeners();
            _CloseBtn.onClick.AddListener(() =>
            {
                gameObject.SetActiveFast(false);
                closeListener();
            });
        }

    }
}
