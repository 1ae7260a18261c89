// The simulated peripherals that the Windows Bluetooth LE stand-in (this folder) finds: it stands in for the radio
// world around the PC's Bluetooth adapter. They are read from the JSON file named by the environment variable
// BLE_STANDIN_DEVICES; with no such variable or file, nothing is found. The file is an array of devices:
//   [ { "name": "HRM-Pro",                     local name (the device watcher skips an empty one)
//       "address": "c1:d3:0a:ea:33:07",        Bluetooth address
//       "rssi": -60,                           signal strength, optional
//       "manufacturerData": "ffff6b00...",     hex of the manufacturer-specific data (AD type 0xFF), optional
//       "serviceData": "2618012000",           hex of the service data, 16-bit UUID first (AD type 0x16), optional
//       "services": [ { "uuid": "180d",        16-bit or full UUID; every service is advertised and offered
//                       "characteristics": [ { "uuid": "2a37", "notify": [ "0048", "0050" ] } ] } ] } ]
// Once notifications are on, a characteristic notifies its "notify" hex payloads in turn, one every 300 ms, round
// again while connected. A write to any characteristic is printed.
// Plain stand-in: a simulation for the Windows Bluetooth LE stand-in, no radio is used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Stubs.WinRT
{
    internal class StandInCharacteristic
    {
        [JsonProperty("uuid")] public string Uuid;
        [JsonProperty("notify")] public List<string> Notify = new List<string>();

        internal Guid Guid => StandInDevice.FullUuid(Uuid);
        internal List<byte[]> Payloads => Notify.Select(StandInDevice.HexBytes).ToList();
    }

    internal class StandInService
    {
        [JsonProperty("uuid")] public string Uuid;
        [JsonProperty("characteristics")] public List<StandInCharacteristic> Characteristics = new List<StandInCharacteristic>();

        internal Guid Guid => StandInDevice.FullUuid(Uuid);
    }

    internal class StandInDevice
    {
        /// <summary>The address of the stand-in adapter itself, the first half of every device id.</summary>
        private const string AdapterAddress = "00:1a:7d:da:71:13";

        [JsonProperty("name")] public string Name = "";
        [JsonProperty("address")] public string Address;
        [JsonProperty("rssi")] public int Rssi = -60;
        [JsonProperty("manufacturerData")] public string ManufacturerData = "";
        [JsonProperty("serviceData")] public string ServiceData = "";
        [JsonProperty("services")] public List<StandInService> Services = new List<StandInService>();

        internal string Id => "BluetoothLE#BluetoothLE" + AdapterAddress + "-" + Address.ToLower();
        internal ulong BluetoothAddress => Convert.ToUInt64(Address.Replace(":", ""), 16);
        internal byte[] ManufacturerBytes => HexBytes(ManufacturerData);
        internal byte[] ServiceDataBytes => HexBytes(ServiceData);

        /// <summary>The 16-bit service UUIDs, each little-endian, as a complete list (AD type 0x03).</summary>
        internal byte[] ShortUuidBytes => Services.Where(s => s.Uuid.Length == 4)
            .SelectMany(s => HexBytes(s.Uuid).Reverse()).ToArray();

        /// <summary>The 128-bit service UUIDs, each little-endian, as a complete list (AD type 0x07).</summary>
        internal byte[] LongUuidBytes => Services.Where(s => s.Uuid.Length != 4)
            .SelectMany(s => HexBytes(s.Guid.ToString("N")).Reverse()).ToArray();

        internal static List<StandInDevice> Load()
        {
            var path = Environment.GetEnvironmentVariable("BLE_STANDIN_DEVICES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new List<StandInDevice>();
            return JsonConvert.DeserializeObject<List<StandInDevice>>(File.ReadAllText(path)) ?? new List<StandInDevice>();
        }

        internal static Guid FullUuid(string uuid)
        {
            return Guid.Parse(uuid.Length == 4 ? "0000" + uuid + "-0000-1000-8000-00805f9b34fb" : uuid);
        }

        internal static byte[] HexBytes(string hex)
        {
            return Convert.FromHexString(hex ?? "");
        }
    }
}
