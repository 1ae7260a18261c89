// Stands in for Windows.Devices.Enumeration (DeviceInformation, DeviceWatcher), as the BLE bridge (001) calls it:
// a started watcher adds each simulated peripheral of the device file (see StandInDevices.cs) once.
// Plain stand-in: a simulation driven by the BLE_STANDIN_DEVICES file (see StandInDevices.cs).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Stubs.WinRT;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint
    }

    public class DeviceInformationUpdate
    {
    }

    public class DeviceInformation
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        internal DeviceInformation(StandInDevice device)
        {
            Id = device.Id;
            Name = device.Name;
            Properties = new Dictionary<string, object>
            {
                { "System.Devices.Aep.DeviceAddress", device.Address },
                { "System.Devices.Aep.SignalStrength", device.Rssi },
                { "System.Devices.Aep.Bluetooth.Le.IsConnectable", true }
            };
        }

        /// <summary>
        /// The filter, property list and kind are all ignored, so every simulated peripheral is
        /// offered with the same three properties; WinRT applies the AQS filter and fetches the
        /// properties asked for.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceWatcher
    {
        private volatile bool _started;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
#pragma warning disable CS0067 // never raised by the stand-in
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
#pragma warning restore CS0067
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        internal DeviceWatcher()
        {
        }

        public void Start()
        {
            _started = true;
            Console.WriteLine("BLE stand-in: device watcher started");
            Task.Run(() =>
            {
                foreach (var device in StandInDevice.Load())
                {
                    if (!_started)
                        return;
                    Added?.Invoke(this, new DeviceInformation(device));
                }
            });
        }

        public void Stop()
        {
            _started = false;
            Console.WriteLine("BLE stand-in: device watcher stopped");
            Stopped?.Invoke(this, null);
        }
    }
}
