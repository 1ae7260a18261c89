/*
 * Builds one company panel. SetContent parses a fixed comma-separated device table with a new
 * DeviceTypeManager and shows companyName in the header. It then creates one DeviceTypeItem row
 * for each device stored under the deviceDict key equal to companyName. Each row goes under
 * electiveItemParent and joins that parent's ToggleGroup. DeviceTypeGroup creates one of these
 * panels for each key and calls SetContent with that key.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using SmartHTTP;
using Utils;
using UnityEngine.Events;
using EasyRoads3Dv3;

public class DeciceTypeCompany : MonoBehaviour
{
    public DeviceTypeItem electiveItemPrefab;
    public Transform electiveItemParent;
    public Text topText;
    DeviceTypeManager deviceTypeManager;
	// Use this for initialization
	void Start ()
    {
		
	}

    public void SetContent(string companyName)
    {
        // This table must match the one in DeviceTypeGroup.SetContent character for character. The
        // keys DeviceTypeGroup passes in come from its own copy, so they only match here if both
        // copies agree.
        string data = "102001,Tacx,Tacx,Booster,Booster,2,-0.0035,0.2964,1.3566,-1.1208\n"
                        + "102002,Tacx,Tacx,Blue Matic,Blue Matic,3,-0.0022,0.2209,0.7928,-0.922\n"
                        + "102003,Tacx,Tacx,Blue Motion,Blue Motion,4,-0.0009,0.1891,2.933,2.7714\n"
                        + "102004,Tacx,Tacx,Blue Twist,Blue Twist,3,-0.0039,0.3185,0.9738,-1.0105\n"
                        + "103001,Elite,Elite,Fluid Gray Roller,Fluid Gray Roller,0,0.0067,-0.155,5.0637,0.0315\n"
                        + "103002,Elite,Elite,Fluid Red Roller,Fluid Red Roller,0,0.0115,0.0519,1.3585,0.2198\n"
                        + "103003,Elite,Elite,Fluid+,Fluid+,3,0.0007,0.2168,0.8166,0.5688\n"
                        + "103004,Elite,Elite,Hydro Mag,Hydro Mag,4,0.00009,0.10452,2.81125,0.52773\n" 
                        + "104001";
        // A new manager is made on every call, so each call parses the table again from scratch.
        deviceTypeManager = new DeviceTypeManager();
        deviceTypeManager.ParseDevice(data);
        topText.text = companyName;

        // Every key is visited, but rows are only created for the key that matches. The result is
        // the same as reading deviceDict[companyName] directly.
        foreach (string key in deviceTypeManager.deviceDict.Keys)
        {
            foreach (var device in deviceTypeManager.deviceDict[key])
            {
                // string.Equals here is ordinal and case-sensitive. A null companyName throws as
                // soon as any device is iterated.
                if (companyName.Equals(key))
                {
                    // The row is parented under electiveItemParent, whose toggle group (if any) its
                    // toggle joins.
                    DeviceTypeItem electiveItem = Instantiate(electiveItemPrefab, electiveItemParent, false) as DeviceTypeItem;
                    electiveItem.SetContent(device, electiveItemParent.GetComponent<ToggleGroup>());
                }
            }
        }
    }

   
}
