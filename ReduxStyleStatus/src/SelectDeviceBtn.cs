/*
 * Shows the state of one device type on a button, rebuilt every frame from BLEBridge.manager. It
 * shows an empty look with search texts when no device is known, a warning look when a device is
 * known but not linked, and a live reading when it is linked.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
public class SelectDeviceBtn : MonoBehaviour
{
    public DeviceType type;

    public Text searchButtonText;

    public Text searchButtonAdditionText;

    public Image searchButtonEffect;

    public SlideText deviceNameText;

    public SlideText deviceTypeNameText;

    public Image icon;

    public Image bg;

    public Sprite[] searchBgSps;

    public Text dataShowText;

    public GameObject dataShowObj;

    public GameObject waningObj;

    public GameObject selectObj;

    public Button selfBtn;

    // Update is called once per frame
    void Update()
    {
        var info = BLEBridge.manager.GetDeviceInfoByType(type);
        // The reading panel is hidden first on every frame and shown again only in the connected
        // branch.
        dataShowObj.SetActive(false);
        if (info != null)
        {
            searchButtonEffect.gameObject.SetActiveFast(true);
            // searchBgSps needs two sprites: index 1 for a known device, and index 0 for the empty
            // or no-signal look.
            bg.sprite = searchBgSps[1];
            bg.color = Color.white;
            deviceTypeNameText.Text = info.getTypeName();
            deviceNameText.Text = info.getName();
            deviceNameText.Color = Utils.Util.ColorFromString("#FFFFFF", 0.5f);
            searchButtonText.text = I18N.manager.GetText("Connected");
            searchButtonAdditionText.text = I18N.manager.GetText("BLS_173");
            // Any connectStatus other than 1 overrides the connected texts and background set just
            // above with the no-signal look, and shows the warning.
            if (info.connectStatus != 1)
            {
                searchButtonText.text = I18N.manager.GetText("NOSIGNAL");
                bg.sprite = searchBgSps[0];
                bg.color = Utils.Util.ColorFromString("#232837FF");
                waningObj.SetActiveFast(true);
                selectObj.SetActiveFast(false);
            }
            else
            {
                selectObj.SetActiveFast(true);
                dataShowObj.SetActive(true);
                waningObj.SetActiveFast(false);
                // Power, trainer and spinning-bike types all show power; a negative reading shows
                // as 0.
                if (type == DeviceType.Power || type == DeviceType.Trainer || type == DeviceType.SpinningBike)
                {
                    dataShowText.text = Mathf.Max(0, info.Power).ToString("0") + I18N.manager.GetText("BLS_358");
                }
                else if (type == DeviceType.Cadence)
                {
                    dataShowText.text = Mathf.Max(info.Cadence, 0).ToString("0") + I18N.manager.GetText("BLS_177");
                }
                else if (type == DeviceType.Speed)
                {
                    // Speed is multiplied by 2.05 and by 3.6 and then rounded; for example, 10
                    // gives 73.8, shown as 74.
                    dataShowText.text = (Mathf.Max(info.Speed, 0) * 2.05f * 3.6f).ToString("0") + I18N.manager.GetText("BLS_364");
                }
                else if (type == DeviceType.Heart)
                {
                    dataShowText.text = Mathf.Max(info.Heart, 0).ToString("0") + I18N.manager.GetText("BLS_178");
                }
            }
        }
        else
        {
            searchButtonEffect.gameObject.SetActiveFast(false);
            bg.sprite = searchBgSps[0];
            deviceTypeNameText.Text = "";
            bg.color = Utils.Util.ColorFromString("#232837");
            deviceNameText.Text = "";
            deviceNameText.Color = Utils.Util.ColorFromString("#3DC172");
            searchButtonText.text = I18N.manager.GetText("BLS_180");
            waningObj.SetActiveFast(false);
            selectObj.SetActiveFast(false);
            searchButtonAdditionText.text = I18N.manager.GetText("BLS_181");
        }

    }
}
