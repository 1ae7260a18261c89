/*
 * Parses comma-separated device records into lists grouped by the type name in the second column.
 * Each call appends to deviceDict rather than replacing it.
 */
using LitJson;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


public class DeviceTypeInfo
{
    public string deviceName;
    public uint userSettingLevel;
}

public class DeviceTypeManager
{
    public Dictionary<string, List<DeviceTypeInfo>> deviceDict = new Dictionary<string, List<DeviceTypeInfo>>();


    public void ParseDevice(string data)
    {
        var records = data.Split('\n');
        // The piece after the last '\n' is skipped; it is empty when the text ends with a newline.
        for (int i = 0; i < records.Length -1; ++i)
        {
            var fields = records[i].Split(',');
            DeviceTypeInfo dto = new DeviceTypeInfo();
            dto.deviceName = fields[4];
            // The sixth column is read as hex, so "1A" gives 26.
            dto.userSettingLevel = uint.Parse(fields[5], NumberStyles.HexNumber);
            string typeName = fields[1];
            if(!deviceDict.ContainsKey(typeName))
            {
                deviceDict[typeName] = new List<DeviceTypeInfo>();
            }
            deviceDict[typeName].Add(dto);
        }
    }
}
