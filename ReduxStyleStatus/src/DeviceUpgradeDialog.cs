/*
 * Lists the devices that need a firmware upgrade each time the dialog is enabled, filling a fixed
 * set of slots. ANT channel wrappers come first and BLE devices after them. Cancel only hides the
 * dialog; confirm hides it and opens a download page in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DeviceUpgradeDialog : MonoBehaviour
{
    public Button cancelBtn;
    public Button confirmBtn;
    public GameObject[] items;

    void Start()
    {
        cancelBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        confirmBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            Application.OpenURL("http://www.vendor.example/download/utility.html");
        });
    }

    void OnEnable()
    {
        SetItemsContent();
    }

    /// <summary>
    /// Gathers ANT wrappers whose channel has needToUpgrade set and BLE devices with NeedToUpgrade,
    /// each once, then fills the slots in that order and hides the rest. For example, 2 wrappers
    /// and 1 device with 5 items fill slots 0–1 and 2 and hide slots 3–4.
    /// </summary>
    void SetItemsContent()
    {
        List<DeviceWrapper> wrappers = new List<DeviceWrapper>();
        foreach (var item in BLEBridge.deviceMan.devices.Values.ToList())
        {
            if (item != null)
            {
                var chl = item.GetChannel();
                if (chl.needToUpgrade && !wrappers.Contains(item))
                {
                    wrappers.Add(item);
                }
            }
        }

        List<DeviceStatus> devices = new List<DeviceStatus>();
        foreach (var item in BLEBridge.manager.bleDevs)
        {
            if (item!=null && item.NeedToUpgrade && !devices.Contains(item))
            {
                devices.Add(item);
            }
        }

        for (var i = 0; i < wrappers.Count; i++)
        {
            items[i].gameObject.SetActive(true);
            // A slot's first three Text children get the name, the current version and the new
            // version, in that order.
            var texts = items[i].GetComponentsInChildren<Text>();
            texts[0].text = wrappers[i].GetChannel().GetName() + ":";
            texts[1].text = I18N.manager.GetText("BLS_832") + wrappers[i].GetChannel().hdVersion;
            texts[2].text = I18N.manager.GetText("BLS_833") + wrappers[i].GetChannel().newVersion;
        }
        for(var i = wrappers.Count; i<wrappers.Count+devices.Count; i++)
        {
            var device = devices[i - wrappers.Count];
            items[i].gameObject.SetActive(true);
            var texts = items[i].GetComponentsInChildren<Text>();
            texts[0].text = device.getName() + ":";
            texts[1].text = I18N.manager.GetText("BLS_832") + BLEBridge.manager.GetBleVersion(device.UUID);
            texts[2].text = I18N.manager.GetText("BLS_833") + device.NewVersion;
        }
        for(var i = wrappers.Count+devices.Count; i<items.Length;i++)
        {
            items[i].gameObject.SetActive(false);
        }
    }

    void Update()
    {
        
    }
}
