/*
 * Shows one device found during a search: its link-type colour, icon and label, its name, a
 * three-bar signal meter, and a connect button that calls the callback given to SetContent. The
 * static ConnectingItem marks the one tile whose connection is in progress. Update swaps that
 * tile's button for a loading image and leaves the button on every other tile. ChangeName and
 * ChangeRssi refresh a tile that is already shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class SearchItem : MonoBehaviour
{
    /// <summary>
    /// Shared by all tiles; null means no connection is in progress.
    /// </summary>
    static public SearchItem ConnectingItem;
    public Image DeviceModeImage;
    public Image DeviceModeIcon;
    public Text DeviceNameText;
    public Text DeviceNameText1;
    public Text DeviceNameText2;
    public Text SingleText;
    public Button ConnectBtn;
    public Image Loading;
    public Image[] BlueTooth;


    /// <summary>
    /// Each of these lists maps a DeviceMode to a colour string, an icon sprite or a text key.
    /// SetContent looks them up with Find, so each mode passed in needs an entry in all three
    /// lists; otherwise Find returns null and reading Data throws.
    /// </summary>
    [SerializeField]
    public List<SerializableDictionary1> DeviceModeColorDic = new List<SerializableDictionary1>() {
        new SerializableDictionary1 (){DeviceMode=DeviceMode.ANT,Data="#2AE575" },
        new SerializableDictionary1 (){DeviceMode=DeviceMode.BLE,Data="#45AFFF" },
    };


    [SerializeField]
    public List<SerializableDictionary2> DeviceModeIconDic = new List<SerializableDictionary2>() {
        new SerializableDictionary2 (){DeviceMode=DeviceMode.ANT},
        new SerializableDictionary2 (){DeviceMode=DeviceMode.BLE},
    };

    [SerializeField]
    public List<SerializableDictionary3> DeviceModeSingleTextDic = new List<SerializableDictionary3>() {
        new SerializableDictionary3 (){DeviceMode=DeviceMode.ANT,Data="BLS_761"},
        new SerializableDictionary3 (){DeviceMode=DeviceMode.BLE,Data="BLS_472"},
    };




    // Update is called once per frame
    void Update()
    {
        // Only the connecting tile takes this branch. It hides the button and shows Loading once,
        // then returns early on later frames while Loading is already active.
        if (ConnectingItem != null && SearchItem.ConnectingItem == this)
        {
            ConnectBtn.interactable = false;
            if (ConnectingItem != this) return;
            ConnectBtn.gameObject.SetActive(false);
            if (Loading.gameObject.activeSelf) return;
            Loading.gameObject.SetActive(true);
            ConnectBtn.gameObject.SetActive(false);

        }
        else
        {
            // Every other tile gets its button back and enabled, and so does every tile when
            // ConnectingItem is null.
            ConnectBtn.gameObject.SetActive(true);
            Loading.gameObject.SetActive(false);
            if (!ConnectBtn.gameObject.activeSelf) ConnectBtn.gameObject.SetActive(true);
            ConnectBtn.interactable = true;
        }
    }

    [System.Serializable]
    public class SerializableDictionary1
    {
        public DeviceMode DeviceMode;
        public string Data;
    }
    [System.Serializable]
    public class SerializableDictionary2
    {
        public DeviceMode DeviceMode;
        public Sprite Data;
    }
    [System.Serializable]
    public class SerializableDictionary3
    {
        public DeviceMode DeviceMode;
        public string Data;
    }

    public void SetContent(DeviceMode deviceMode, string deviceName, int rssi, int model, int subModel, Util.NoneParamFunction noneParamFunction, DeviceType currentSearchType)
    {
        //DeviceModeImage
        DeviceModeImage.color = Util.ColorFromString(DeviceModeColorDic.Find(v => v.DeviceMode == deviceMode).Data);
        DeviceModeIcon.sprite = DeviceModeIconDic.Find(v => v.DeviceMode == deviceMode).Data;
        SingleText.text = I18N.manager.GetText(DeviceModeSingleTextDic.Find(v => v.DeviceMode == deviceMode).Data);
        SingleText.color = Util.ColorFromString("#E4E6F5");
        // An ANT device shows the name as given. Any other mode shows that name plus a brand
        // looked up from the model number, or a name based on the search type when no brand is
        // found, and a type name built from model and subModel.
        if (deviceMode == DeviceMode.ANT)
        {
            DeviceNameText.text = deviceName;
        }
        else
        {

            var brand = BLEBridge.manager.GetBrandByModelNum(model);
            var displayName = "";
            if (brand != "")
            {
                displayName = brand;
            }
            else
            {
                displayName = BLEBridge.manager.GetNameByDeviceType("", currentSearchType);

            }
            DeviceNameText.text = deviceName;
            DeviceNameText1.text = displayName;
            DeviceNameText2.text = BLEBridge.manager.GetDeviceTypeName(model, deviceMode == DeviceMode.ANT ? -1 : subModel);
        }



        // Three bands: -45 or more lights all bars green; above -90, for example -60, lights two
        // bars yellow; -90 or less lights one bar red. BlueTooth needs at least three images.
        if (rssi >= -45)
        {
            foreach (var item in BlueTooth)
            {
                item.color = Util.ColorFromString("#2AE575FF");
            }
        }
        else if (rssi > -90)
        {
            BlueTooth[0].color = Util.ColorFromString("#FFD836FF");
            BlueTooth[1].color = Util.ColorFromString("#FFD836FF");
            BlueTooth[2].color = Util.ColorFromString("#374056FF");
        }
        else
        {
            BlueTooth[0].color = Util.ColorFromString("#F84B5EFF");
            BlueTooth[1].color = Util.ColorFromString("#374056FF");
            BlueTooth[2].color = Util.ColorFromString("#374056FF");
        }
        // Listeners are cleared so that reusing the tile for another device keeps only one connect
        // action.
        ConnectBtn.onClick.RemoveAllListeners();
        ConnectBtn.onClick.AddListener(() => { noneParamFunction.Invoke(); });

    }

    public void ChangeName(string deviceName)
    {
        DeviceNameText.text = deviceName;
    }

    /// <summary>
    /// Applies the same bands and colours as SetContent to a new signal reading.
    /// </summary>
    public void ChangeRssi(int rssi)
    {
        if (rssi >= -45)
        {
            foreach (var item in BlueTooth)
            {
                item.color = Util.ColorFromString("#2AE575FF");
            }
        }
        else if (rssi > -90)
        {
            BlueTooth[0].color = Util.ColorFromString("#FFD836FF");
            BlueTooth[1].color = Util.ColorFromString("#FFD836FF");
            BlueTooth[2].color = Util.ColorFromString("#374056FF");
        }
        else
        {
            BlueTooth[0].color = Util.ColorFromString("#F84B5EFF");
            BlueTooth[1].color = Util.ColorFromString("#374056FF");
            BlueTooth[2].color = Util.ColorFromString("#374056FF");
        }
    }
}
