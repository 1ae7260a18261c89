using System;
using UnityEngine;

/// <summary>
/// Ids sent with every HTTP request (SmartHTTP): a device id made once and kept in PlayerPrefs,
/// and a session id made once per run of the game.
/// </summary>
public static class UUIDHelper
{
    const string DeviceKey = "DeviceUUID";

    private static string deviceUUID;
    private static readonly string sessionUUID = Guid.NewGuid().ToString();

    public static string GetDeviceUUID()
    {
        if (string.IsNullOrEmpty(deviceUUID))
        {
            deviceUUID = PlayerPrefs.GetString(DeviceKey, "");
            if (string.IsNullOrEmpty(deviceUUID))
            {
                deviceUUID = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(DeviceKey, deviceUUID);
                PlayerPrefs.Save();
            }
        }
        return deviceUUID;
    }

    public static string GetSessionUUID()
    {
        return sessionUUID;
    }
}
