// Stands in for Windows.Devices.Bluetooth (BluetoothLEDevice) and Windows.Devices.Bluetooth.GenericAttributeProfile
// (GATT services and characteristics), as the BLE bridge (001) calls them: a simulated peripheral of the device file
// (see StandInDevices.cs) connects when its GATT services are asked for; a characteristic notifies its payloads once
// notifications are on; a write to a characteristic is printed.
// Plain stand-in: a simulation driven by the BLE_STANDIN_DEVICES file (see StandInDevices.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Stubs.WinRT;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected
    }

    public class BluetoothLEDevice : IDisposable
    {
        internal readonly StandInDevice Simulated;
        private List<GattDeviceService> _services;

        public string DeviceId => Simulated.Id;

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>The stand-in link does not drop by itself, so this never fires.</summary>
#pragma warning disable CS0067 // never raised by the stand-in
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;
#pragma warning restore CS0067

        private BluetoothLEDevice(StandInDevice simulated)
        {
            Simulated = simulated;
        }

        /// <summary>Gives null for an id that no simulated peripheral has.</summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return new StandInOperation<BluetoothLEDevice>(() =>
            {
                var simulated = StandInDevice.Load().FirstOrDefault(d => d.Id == deviceId);
                return simulated == null ? null : new BluetoothLEDevice(simulated);
            });
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            return new StandInOperation<GattDeviceServicesResult>(() =>
            {
                if (_services == null)
                {
                    _services = Simulated.Services.Select(s => new GattDeviceService(this, s)).ToList();
                    ConnectionStatus = BluetoothConnectionStatus.Connected;
                    Console.WriteLine("BLE stand-in: connected " + Simulated.Name);
                }
                return new GattDeviceServicesResult { Status = GattCommunicationStatus.Success, Services = _services };
            });
        }

        public void Dispose()
        {
            if (ConnectionStatus == BluetoothConnectionStatus.Connected)
                Console.WriteLine("BLE stand-in: disconnected " + Simulated.Name);
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify = 1
    }

    public class GattDeviceServicesResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattDeviceService> Services { get; internal set; }
    }

    public class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; internal set; }
    }

    public class GattReadClientCharacteristicConfigurationDescriptorResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public GattClientCharacteristicConfigurationDescriptorValue ClientCharacteristicConfigurationDescriptor { get; internal set; }
    }

    public class GattWriteResult
    {
        public GattCommunicationStatus Status { get; internal set; }
    }

    public class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; internal set; }
    }

    public class GattDeviceService : IDisposable
    {
        private readonly List<GattCharacteristic> _characteristics;

        public Guid Uuid { get; private set; }

        public BluetoothLEDevice Device { get; private set; }

        internal GattDeviceService(BluetoothLEDevice device, StandInService simulated)
        {
            Device = device;
            Uuid = simulated.Guid;
            _characteristics = simulated.Characteristics.Select(c => new GattCharacteristic(this, c)).ToList();
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            return new StandInOperation<GattCharacteristicsResult>(() =>
                new GattCharacteristicsResult { Status = GattCommunicationStatus.Success, Characteristics = _characteristics });
        }

        /// <summary>
        /// An empty body that releases nothing, unlike WinRT, where disposing a GattDeviceService
        /// closes it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class GattCharacteristic
    {
        /// <summary>Time between two notifications of a characteristic.</summary>
        private const int NotifyIntervalMs = 300;

        private readonly StandInCharacteristic _simulated;
        private GattClientCharacteristicConfigurationDescriptorValue _configuration;

        public Guid Uuid { get; private set; }

        public GattDeviceService Service { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal GattCharacteristic(GattDeviceService service, StandInCharacteristic simulated)
        {
            Service = service;
            _simulated = simulated;
            Uuid = simulated.Guid;
        }

        public IAsyncOperation<GattReadClientCharacteristicConfigurationDescriptorResult> ReadClientCharacteristicConfigurationDescriptorAsync()
        {
            return new StandInOperation<GattReadClientCharacteristicConfigurationDescriptorResult>(() =>
                new GattReadClientCharacteristicConfigurationDescriptorResult
                {
                    Status = GattCommunicationStatus.Success,
                    ClientCharacteristicConfigurationDescriptor = _configuration
                });
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            return new StandInOperation<GattCommunicationStatus>(() =>
            {
                Configure(clientCharacteristicConfigurationDescriptorValue);
                return GattCommunicationStatus.Success;
            });
        }

        public IAsyncOperation<GattWriteResult> WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            return new StandInOperation<GattWriteResult>(() =>
            {
                Configure(clientCharacteristicConfigurationDescriptorValue);
                return new GattWriteResult { Status = GattCommunicationStatus.Success };
            });
        }

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return new StandInOperation<GattCommunicationStatus>(() =>
            {
                var bytes = ((StandInBuffer)value).Bytes;
                Console.WriteLine("BLE stand-in: write " + Service.Device.Simulated.Name + " " + Uuid + " " + BitConverter.ToString(bytes).Replace("-", ""));
                return GattCommunicationStatus.Success;
            });
        }

        /// <summary>Turning notifications on starts the payloads, in turn and round again, while the link is up.</summary>
        private void Configure(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            var wasOn = _configuration == GattClientCharacteristicConfigurationDescriptorValue.Notify;
            _configuration = value;
            if (wasOn || value != GattClientCharacteristicConfigurationDescriptorValue.Notify || _simulated.Payloads.Count == 0)
                return;
            new Thread(() =>
            {
                for (var i = 0; Service.Device.ConnectionStatus == BluetoothConnectionStatus.Connected; i++)
                {
                    var payload = _simulated.Payloads[i % _simulated.Payloads.Count];
                    ValueChanged?.Invoke(this, new GattValueChangedEventArgs { CharacteristicValue = new StandInBuffer(payload) });
                    Thread.Sleep(NotifyIntervalMs);
                }
                _configuration = default(GattClientCharacteristicConfigurationDescriptorValue);
            }) { IsBackground = true }.Start();
        }
    }
}
