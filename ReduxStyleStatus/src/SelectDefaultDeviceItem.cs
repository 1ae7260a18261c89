/*
 * Represents one device type in a list for picking the default device, with a toggle marking the
 * current default. OnEnable turns the toggle on for the type matching
 * BLEBridge.manager.defaultPowerDevice and records that tile in the static defalutItem. Update
 * refreshes the names, status and interactivity from the bridge every frame. Pressing a tile moves
 * the toggle onto it, and moving the pointer off the tile moves the toggle back to the recorded
 * default.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SelectDefaultDeviceItem : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    public Image icon;

    public SlideText nameText;

    public SlideText nameTypeText;

    public Text statusText;

    public Button selfBtn;

    public Toggle choisedToggle;

    public DeviceType type;

    public Text toggleText;

    public static SelectDefaultDeviceItem defalutItem;

    void Start()
    {
        statusText.gameObject.SetActiveFast(type == DeviceType.Speed);
    }

    private void OnEnable()
    {
        // The toggle is on only when a device of this type is known and this type is the stored
        // default.
        if (BLEBridge.manager.GetDeviceInfoByType(type) != null)
        {
            if (BLEBridge.manager.defaultPowerDevice == (int)type)
            {
                choisedToggle.isOn = true;
                defalutItem = this;
                toggleText.text = I18N.manager.GetText("BLS_169");
            }
            else
            {
                toggleText.text = I18N.manager.GetText("BLS_170");
                choisedToggle.isOn = false;
            }
        }
        else
        {
            toggleText.text = I18N.manager.GetText("BLS_170");
            choisedToggle.isOn = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        var info = BLEBridge.manager.GetDeviceInfoByType(type);
        if (info == null)
        {
            // With no device of this type, the name is cleared and both controls are disabled.
            DisableStatus();
            selfBtn.interactable = false;
            choisedToggle.interactable = false;
        }
        else
        {
            nameText.Text = info.getName();
            selfBtn.interactable = true;
            choisedToggle.interactable = true;
            if (type == DeviceType.Speed)
            {
                statusText.text = "无法参与官方赛事\n仅做体验使用";
                choisedToggle.interactable = true;
            }
        }
        if (info!=null) nameTypeText.Text = info.getTypeName();
        toggleText.text = choisedToggle.isOn ? I18N.manager.GetText("BLS_169") : I18N.manager.GetText("BLS_170");

        
    }

    void DisableStatus()
    {
        nameText.Text = "";
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // The default tile's toggle is turned off, and this tile's toggle is turned on only if its
        // button is usable. Releasing the pointer changes nothing, so a press that ends over the
        // tile keeps this tile's toggle on.
        if (defalutItem!=null)
        {
            defalutItem.choisedToggle.isOn = false;
        }
        if (selfBtn.interactable)
        {
            choisedToggle.isOn = true;
        } 
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // If this is the default tile itself, its toggle is switched off and then straight back
        // on.
        choisedToggle.isOn = false;
        if (defalutItem != null)
        {
            defalutItem.choisedToggle.isOn = true;
        }
    }

    private void OnDisable()
    {
        // Clearing the toggle on disable lets OnEnable rebuild the toggle state each time the tile
        // is enabled.
        choisedToggle.isOn = false;
    }
}
