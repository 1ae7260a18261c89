/*
 * Shows one device-type row: its connection state and live reading, recomputed every frame. The
 * DeviceType field picks the localization key and icon from the two serialized lookup lists, and
 * the device model from BLEBridge. The row has three states. With no model it shows the search
 * prompt. With a model whose connectStatus is not 1 it shows a no-signal warning. Otherwise it
 * shows the current power, cadence, speed or heart value for that type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using UnityEngine.UI;

namespace Device
{
    public class DeviceTypeItem : MonoBehaviour
    {
        public DeviceType DeviceType;
        public Text DeviceTypeText;
        public Image DeviceTypeIcon;
        public Text UseableDeviceText;
        public Text searchButtonText;
        public Text searchButtonAdditionText;
        public Image searchButtonEffect;
        public SlideText deviceNameText;
        public SlideText deviceTypeNameText;
        public Image bg;
        /// <summary>
        /// Index 0 is the background for the disconnected and no-signal states, and index 1 is the
        /// connected background, so at least two sprites are required.
        /// </summary>
        public Sprite[] searchBgSps;
        public Text dataShowText;
        public GameObject dataShowObj;
        public GameObject waningObj;
        public GameObject selectObj;

        /// <summary>
        /// Update looks up the key with List.Find. A device type with no entry here makes Find
        /// return null, and reading .Data then throws, so every type a row can show needs an entry.
        /// </summary>
        [SerializeField]
        public List<DeviceTypeNameI18N> DeviceTypeNameI18NDic = new List<DeviceTypeNameI18N>
        {
            new DeviceTypeNameI18N() {DeviceType = global::DeviceType.Fec, Data = "FECEquipment"},
            new DeviceTypeNameI18N() {DeviceType = global::DeviceType.Power, Data = "PowerDeviceDropDown"},
            new DeviceTypeNameI18N() {DeviceType = global::DeviceType.Speed, Data = "SpeedDeviceDropDown"},
            new DeviceTypeNameI18N() {DeviceType = global::DeviceType.Heart, Data = "BLS_912"},
            new DeviceTypeNameI18N() {DeviceType = global::DeviceType.Cadence, Data = "BLS_141"}
        };

        /// <summary>
        /// The sprites are left unset in code and assigned in the inspector. Like the name list, it
        /// needs an entry for every type the row can show.
        /// </summary>
        [SerializeField]
        public List<DeviceTypeIconN> DeviceTypeIconDic = new List<DeviceTypeIconN>
        {
            new DeviceTypeIconN() {DeviceType = global::DeviceType.Fec},
            new DeviceTypeIconN() {DeviceType = global::DeviceType.Power},
            new DeviceTypeIconN() {DeviceType = global::DeviceType.Speed},
            new DeviceTypeIconN() {DeviceType = global::DeviceType.Heart},
            new DeviceTypeIconN() {DeviceType = global::DeviceType.Cadence}
        };

        public void SetDeviceType(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }

        [Serializable]
        public class DeviceTypeNameI18N
        {
            public DeviceType DeviceType;
            public String Data;
        }

        [Serializable]
        public class DeviceTypeIconN
        {
            public DeviceType DeviceType;
            public Sprite Data;
        }

        /// <summary>
        /// Runs every frame, so all texts, colors and visibility follow BLEBridge's current state
        /// with no caching.
        /// </summary>
        private void Update()
        {
            DeviceTypeText.text = I18N.manager.GetText(DeviceTypeNameI18NDic
                .Find(v => v.DeviceType == DeviceType).Data);
            DeviceTypeIcon.sprite = DeviceTypeIconDic.Find(v => v.DeviceType == DeviceType).Data;
            var model = BLEBridge.manager.GetDeviceInfoByType(DeviceType);
            // The hint that usable devices exist is shown only when nothing of this type is
            // connected but BLEBridge reports an available device of that type.
            UseableDeviceText.gameObject.SetActiveFast(model == null &&
                                                       BLEBridge.manager.ContainAvailableDevice((int) DeviceType));
            // Hidden first and re-shown only on the connected-with-signal path, so the no-signal
            // early return leaves it hidden.
            dataShowObj.SetActive(false);
            if (model != null)
            {
                searchButtonEffect.gameObject.SetActiveFast(true);
                bg.sprite = searchBgSps[1];
                bg.color = Color.white;
                // Models with manufacturer value 107 supply both a composed name and a type name
                // through methods. Other models only set the device name.
                if (model._DeducedManu == 107)
                {
                    deviceNameText.Text = model.getName();
                    deviceTypeNameText.Text = model.getTypeName();
                }
                else
                {
                    deviceNameText.Text = model.Name;
                }

                deviceNameText.Color = "#FFFFFF".ColorFromString(0.5F);
                searchButtonText.text = I18N.manager.GetText("Connected");
                searchButtonAdditionText.text = I18N.manager.GetText("BLS_173");
                // Only connectStatus 1 counts as a live signal. Any other value shows the warning
                // and returns before any reading is displayed.
                if (model.connectStatus != 1)
                {
                    searchButtonText.text = I18N.manager.GetText("NOSIGNAL");
                    bg.sprite = searchBgSps[0];
                    bg.color = "#232837FF".ColorFromString();
                    waningObj.SetActiveFast(true);
                    selectObj.SetActiveFast(false);
                    return;
                }

                selectObj.SetActiveFast(true);
                dataShowObj.SetActive(true);
                waningObj.SetActiveFast(false);
                switch (DeviceType)
                {
                    case global::DeviceType.Fec:
                    case global::DeviceType.Power:
                    case global::DeviceType.SpinningBike:
                        // Negative power is clamped to 0, and the "0" format rounds to a whole
                        // number, e.g. 187.6 becomes "188".
                        dataShowText.text = Mathf.Max(0, model.Power).ToString("0") + I18N.manager.GetText("BLS_358");
                        break;
                    case global::DeviceType.Cadence:
                        // speedCadenceBit is read as a bitmask with value 2 for cadence. A BLE
                        // model with a nonzero mask lacking that bit (e.g. mask 1) shows a message
                        // instead of a number. A mask of 0 still shows the cadence value.
                        if (model.DeviceMode == DeviceMode.BLE && (model.speedCadenceBit & 2) == 0 &&
                            model.speedCadenceBit != 0)
                        {
                            dataShowText.text = I18N.manager.GetText("BLS_175");
                        }
                        else
                        {
                            dataShowText.text = Mathf.Max(model.Cadence, 0).ToString("0") + I18N.manager.GetText("BLS_177");
                        }

                        break;
                    case global::DeviceType.Speed:
                        // Same rule as cadence, using value 1 for speed: mask 2 shows the message,
                        // while masks 0, 1 and 3 show the speed.
                        if (model.DeviceMode == DeviceMode.BLE && (model.speedCadenceBit & 1) == 0 &&
                            model.speedCadenceBit != 0)
                        {
                            dataShowText.text = I18N.manager.GetText("BLS_176");
                        }
                        else
                        {
                            // The clamped speed is multiplied by 2.05 × 3.6 = 7.38, e.g. Speed 3
                            // gives 22.14, shown as "22".
                            dataShowText.text = (Mathf.Max(model.Speed, 0) * (2.05F * 3.6F)).ToString("0") +
                                                I18N.manager.GetText("BLS_364");
                        }

                        break;
                    case global::DeviceType.Heart:
                        dataShowText.text = Mathf.Max(model.Heart, 0).ToString("0") + I18N.manager.GetText("BLS_178");
                        break;
                    default:
                        // Any connected type not listed above throws here, which aborts this
                        // Update on every frame while such a model is present.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                // No model for this type: reset to the search prompt, clearing both name texts and
                // hiding the warning and selection marks.
                searchButtonEffect.gameObject.SetActiveFast(false);
                bg.sprite = searchBgSps[0];
                deviceTypeNameText.Text = "";
                bg.color = Utils.Util.ColorFromString("#232837");
                deviceNameText.Text = "";
                deviceNameText.Color = "#3DC172".ColorFromString();
                searchButtonText.text = I18N.manager.GetText("BLS_180");
                waningObj.SetActiveFast(false);
                selectObj.SetActiveFast(false);
                searchButtonAdditionText.text = I18N.manager.GetText("BLS_181");
            }
        }
    }
}
