/*
 * One row in a device chooser list for a found sensor channel. SetItem labels the row, shows the
 * live reading that matches the chooser's target kind, and binds the connect button. Connect hands
 * the channel's device number, transmission type and search type back to the chooser dialog and
 * closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartHTTP;

public class DeviceItem : MonoBehaviour {

    public Text leftText;
    public Text valueText;
    public ANTChannel channelId;
    /// <summary>
    /// Stays false until SetItem runs, so a click on a row that was never filled is ignored.
    /// </summary>
    bool isAvaiable;
    public SearchType searchType;
    public SelectDeviceAlert chooserDia;
    Shadow[] shadowArr;
    public Button ConnectBtn;

	public DeviceItem() {

	}

    void Awake() {
        shadowArr = this.GetComponentsInChildren<Shadow>();
    }

    public void SetItem(SearchType s, ANTChannel channel) {
        this.channelId = channel;

        // Manufacturer text is tried first; an empty result falls back to the generic name for the
        // search type.
        string temp = GameController.manager.GetDeviceManuInfo(channel.deviceNumber, channel.deviceTypeID, channel.manufacturerID,
                                                               channel.modelNumber);
        if (temp == string.Empty)
            temp = GameController.manager.GetTypeName(s);

        // Label is name, device number, dash, transmission type; e.g. name "X", device 12345, type
        // 5 gives "X12345-5".
        leftText.text = temp + channel.deviceNumber.ToString() + "-" + channel.transmissionTypeID.ToString();
        searchType = s;
        isAvaiable = true;

        // The reading shown depends on what the chooser is looking for; FEC and power both show
        // watts.
        switch (chooserDia.targetProvide) {
            case ProvideStatus.ProvideFEC:
                // Format "0" rounds to a whole number, e.g. 187.6 becomes "188w".
                valueText.text = channelId.GetPower().ToString("0") + "w"; 
                break;
            case ProvideStatus.ProvideCadence:
                valueText.text = channelId.GetCadence().ToString("0") + "RPM";
                break;
            case ProvideStatus.ProvideHeart:            
                valueText.text = channelId.GetHeartRate().ToString("0") + "BPM";
                break;
            case ProvideStatus.ProvidePower:
                valueText.text = channelId.GetPower().ToString("0") + "w";
                break;
            case ProvideStatus.ProvideSpeed:
                // Speed keeps one decimal and has no unit suffix.
                valueText.text = channelId.GetSpeed().ToString("0.0");
                break;
            // Any other target leaves valueText with whatever it held before.
            default:
                break;
        }

        // Clearing first stops repeated SetItem calls on a reused row from stacking several
        // Connect handlers.
        ConnectBtn.onClick.RemoveAllListeners();
        ConnectBtn.onClick.AddListener(this.Connect);
    }

    void Connect(){
        if (isAvaiable) {
            chooserDia.SetCandi(channelId.deviceNumber, channelId.transmissionTypeID, searchType);
            chooserDia.HideDialog(false);
        }
    }
}
