// Stands in for Windows.Devices.Bluetooth.Advertisement (the advertisement watcher and what it receives), as the BLE
// bridge (001) calls it: while started, each simulated peripheral of the device file (see StandInDevices.cs)
// advertises every 500 ms, a connectable advertisement (flags, service UUIDs) followed by a scan response
// (manufacturer data, service data).
// Plain stand-in: a simulation driven by the BLE_STANDIN_DEVICES file (see StandInDevices.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using Stubs.WinRT;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Active
    }

    public enum BluetoothLEAdvertisementType
    {
        ConnectableUndirected,
        ScanResponse
    }

    public class BluetoothLEAdvertisementDataSection
    {
        public byte DataType { get; private set; }
        public IBuffer Data { get; private set; }

        internal BluetoothLEAdvertisementDataSection(byte dataType, byte[] data)
        {
            DataType = dataType;
            Data = new StandInBuffer(data);
        }
    }

    public class BluetoothLEAdvertisement
    {
        public IList<BluetoothLEAdvertisementDataSection> DataSections { get; } = new List<BluetoothLEAdvertisementDataSection>();
    }

    public class BluetoothLEAdvertisementReceivedEventArgs
    {
        public ulong BluetoothAddress { get; internal set; }
        public BluetoothLEAdvertisementType AdvertisementType { get; internal set; }
        public BluetoothLEAdvertisement Advertisement { get; } = new BluetoothLEAdvertisement();
    }

    public class BluetoothLEAdvertisementWatcher
    {
        private volatile bool _started;

        /// <summary>
        /// Only stored here: scan responses are sent in any mode. On Windows the default is passive
        /// scanning, which receives no scan responses.
        /// </summary>
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;

        public void Start()
        {
            _started = true;
            Console.WriteLine("BLE stand-in: advertisement watcher started");
            var devices = StandInDevice.Load();
            new Thread(() =>
            {
                while (_started)
                {
                    foreach (var device in devices)
                    {
                        var advertisement = new BluetoothLEAdvertisementReceivedEventArgs
                        {
                            BluetoothAddress = device.BluetoothAddress,
                            AdvertisementType = BluetoothLEAdvertisementType.ConnectableUndirected
                        };
                        advertisement.Advertisement.DataSections.Add(new BluetoothLEAdvertisementDataSection(0x01, new byte[] { 0x06 }));
                        if (device.ShortUuidBytes.Length > 0)
                            advertisement.Advertisement.DataSections.Add(new BluetoothLEAdvertisementDataSection(0x03, device.ShortUuidBytes));
                        if (device.LongUuidBytes.Length > 0)
                            advertisement.Advertisement.DataSections.Add(new BluetoothLEAdvertisementDataSection(0x07, device.LongUuidBytes));
                        var scanResponse = new BluetoothLEAdvertisementReceivedEventArgs
                        {
                            BluetoothAddress = device.BluetoothAddress,
                            AdvertisementType = BluetoothLEAdvertisementType.ScanResponse
                        };
                        if (device.ManufacturerBytes.Length > 0)
                            scanResponse.Advertisement.DataSections.Add(new BluetoothLEAdvertisementDataSection(0xFF, device.ManufacturerBytes));
                        if (device.ServiceDataBytes.Length > 0)
                            scanResponse.Advertisement.DataSections.Add(new BluetoothLEAdvertisementDataSection(0x16, device.ServiceDataBytes));
                        if (!_started)
                            return;
                        Received?.Invoke(this, advertisement);
                        Received?.Invoke(this, scanResponse);
                    }
                    Thread.Sleep(500);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // Only clears the flag: the loop ends at its next check and no Stopped event is
            // raised, unlike the Windows watcher.
            _started = false;
            Console.WriteLine("BLE stand-in: advertisement watcher stopped");
        }
    }
}
