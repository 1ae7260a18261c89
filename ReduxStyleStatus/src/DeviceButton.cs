/*
 * A Button subclass that shows the connection state of one device slot, found by provider in
 * BLEBridge.deviceMan each frame. DoStateTransition replaces the usual button tinting and only
 * records whether the pointer hovers. Update combines that flag with the device's signal to pick a
 * status code and one of the SetStatus methods, which set sprites, colours and visible child
 * elements. Status is 0 for an empty slot, 1 for a device without signal, 2 for a connected one
 * and -1 when no devices are available. CanBeConnect is true only for 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class DeviceButton : Button
{
    public Image outline;
    public ProvideStatus provider;
    /// <summary>
    /// Rewritten by Update every frame, so a value set from outside lasts at most one frame.
    /// </summary>
    public int status;
    /// <summary>
    /// Set only through DoStateTransition: true when Highlighted, false when Normal, Pressed or
    /// Disabled.
    /// </summary>
    public bool isHover;
	public Image deviceImg;
    public Sprite[] sps;
	public Text nameText;
	public Text deviceText;
	public Image deviceDot;
	public Text sigText;
	public Button releaseBtn;

	private Color actTextColor = "#ffffff".ColorFromString();
	/// <summary>
	/// The nor colours pass 0.3 as the second ColorFromString argument and are used for inactive
	/// parts; the act colours are used for a device with signal.
	/// </summary>
	private Color norTextColor = "#ffffff".ColorFromString(1f*0.3f);
	private Color actDeviceColor = "#ffffffB2".ColorFromString();
	private Color norDeviceColor = "#ffffff".ColorFromString(1f*0.3f);
	private Color actDeviceDotColor = "#14fbbab2".ColorFromString();
	private Color norDeviceDotColor = "#ffffff".ColorFromString(1f*0.3f);

    public bool CanBeConnect()
    {
        return status == 0;
    }

    void OnHover()
    {
        isHover = true;
    }
    void OnNormal()
    {
        isHover = false;
    }
    void OnPress()
    {
        isHover = false;
    }
    void OnInteactive()
    {
        isHover = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Resets the selectable's pointer and selection state whenever the button is disabled.
        InstantClearState();
    }


    private string GetNameByDW(DeviceWrapper w)
    {
        // Falls back to the generic type name when no manufacturer info is found, then appends the
        // device number and transmit type, so device number 12345 with transmit type 1 ends in
        // "12345-1".
        string title = GameController.manager.GetDeviceManuInfo(w.deviceNum, w.GetChannel().DeviceTypeID, w.GetChannel().manufacturerID, w.GetChannel().modelNumber);
        if (title == string.Empty)
        {
            title = GameController.manager.GetTypeName(w.type);
        }
        title = title + w.deviceNum.ToString() + "-" + w.GetChannel()._transmitType;
        return title;
    }

    void Update()
    {
        DeviceManager manager = null;
        // Skips the whole frame while the managers are not yet available.
        if (GameController.manager != null && BLEBridge.deviceMan != null)
        {
            manager = BLEBridge.deviceMan;
        }
        else
        {
            Debug.Log("Return");
            return;
        }

        DeviceWrapper dw = manager.GetChannel(provider);
        if (dw != null)
        {
            if (isHover)
            {
                // A device counts as without signal only when sigOk is false and UpgradeSignalTemp
                // also returns false; if either is true the status is 2.
                if (!dw.sigOk && !dw.UpgradeSignalTemp())
                {    
                    status = 1;
					SetConnectStatusHover(dw,true);
                }
                else
                {
                    status = 2;
					SetConnectStatusHover(dw,false);
                }
            }
            else
            {
                if (!dw.sigOk && !dw.UpgradeSignalTemp())
                {
                    status = 1;
                    SetStatusConnectionLost(dw);
                }
                else
                {
                    status = 2;
                    SetStatusConnected(dw);
                }
            }
        }
        else
        {
            status = 0;
            if (isHover)
            {
                SetStatusHover();
            }
            else
            {
                SetStatusNormal();
            }
        }

        // Checked last, so it overrides whatever the branches above chose, even for a connected
        // device.
        if (!BLEBridge.deviceMan.DeviceAvailable)
        {
            status = -1;
            SetStatusDisable();
        }
    }

	/// <summary>
	/// noSignal true gives the connection-lost look and false the connected look, but here the
	/// outline stays visible while hovered.
	/// </summary>
	private void SetConnectStatusHover(DeviceWrapper w, bool noSignal)
    {
		outline.gameObject.SetActive(true);
		if(noSignal){
			deviceText.text = GetNameByDW(w);
			deviceImg.sprite = sps[0];
			deviceImg.color = actTextColor;
			nameText.color = norTextColor;
			deviceText.color = norDeviceColor;
			deviceDot.color = norDeviceDotColor;
			releaseBtn.gameObject.SetActiveFast(true);
			sigText.gameObject.SetActiveFast(true);
			deviceText.gameObject.SetActiveFast(true);
			deviceDot.gameObject.SetActiveFast(true);
		}else{
			deviceText.text = GetNameByDW(w);
			deviceImg.sprite = sps[1];
			deviceImg.color = actTextColor;
			nameText.color = actTextColor;
			deviceText.color = actDeviceColor;
			deviceDot.color = actDeviceDotColor;
			releaseBtn.gameObject.SetActiveFast(true);
			sigText.gameObject.SetActiveFast(false);
			deviceText.gameObject.SetActiveFast(true);
			deviceDot.gameObject.SetActiveFast(true);
		}
    }

    private void SetStatusConnected(DeviceWrapper w)
    {
		deviceText.text = GetNameByDW(w);
		deviceImg.sprite = sps[1];
		deviceImg.color = actTextColor;
		nameText.color = actTextColor;
		deviceText.color = actDeviceColor;
		deviceDot.color = actDeviceDotColor;
		releaseBtn.gameObject.SetActiveFast(true);
		sigText.gameObject.SetActiveFast(false);
		deviceText.gameObject.SetActiveFast(true);
		deviceDot.gameObject.SetActiveFast(true);
        outline.gameObject.SetActive(false);
    }

    private void SetStatusConnectionLost(DeviceWrapper w)
    {
		deviceText.text = GetNameByDW(w);
		deviceImg.sprite = sps[0];
		deviceImg.color = actTextColor;
		nameText.color = norTextColor;
		deviceText.color = norDeviceColor;
		deviceDot.color = norDeviceDotColor;
		releaseBtn.gameObject.SetActiveFast(true);
		sigText.gameObject.SetActiveFast(true);
		deviceText.gameObject.SetActiveFast(true);
		deviceDot.gameObject.SetActiveFast(true);
		outline.gameObject.SetActive(false);
    }

    /// <summary>
    /// Empty slot: only the device image and name stay visible; the release button, signal text,
    /// device text and dot are hidden.
    /// </summary>
    private void SetStatusNormal()
    {
		deviceImg.sprite = sps[0];
        nameText.color = norTextColor;
		deviceImg.color = actTextColor;
		sigText.gameObject.SetActiveFast(false);
		releaseBtn.gameObject.SetActiveFast(false);
		deviceText.gameObject.SetActiveFast(false);
		deviceDot.gameObject.SetActiveFast(false);
        outline.gameObject.SetActive(false);
    }

    private void SetStatusDisable()
    {
		deviceImg.sprite = sps[0];
		deviceImg.color = norTextColor;
		nameText.color = norTextColor;
		sigText.gameObject.SetActiveFast(false);
		releaseBtn.gameObject.SetActiveFast(false);
		deviceText.gameObject.SetActiveFast(false);
		deviceDot.gameObject.SetActiveFast(false);
		outline.gameObject.SetActive(false);
    }

    private void SetStatusHover()
    {
		deviceImg.sprite = sps[0];
        nameText.color = actTextColor;
		sigText.gameObject.SetActiveFast(false);
		releaseBtn.gameObject.SetActiveFast(false);
		deviceText.gameObject.SetActiveFast(false);
		deviceDot.gameObject.SetActiveFast(false);
		outline.gameObject.SetActive(true);
    }

    /// <summary>
    /// No base call, so Button's own colour or sprite transition never runs; only isHover changes.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        switch (state)
        {
            case SelectionState.Normal:
                OnNormal();
                break;
            case SelectionState.Highlighted:
                OnHover();
                break;
            case SelectionState.Pressed:
                OnPress();
                break;
            case SelectionState.Disabled:
                OnInteactive();
                break;
            default:
                break;
        }
    }
}
