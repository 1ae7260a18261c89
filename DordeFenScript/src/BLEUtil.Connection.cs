using System;
using System.Linq;

namespace DordeFen.Script
{
    public partial class BLEUtil
    {
        /// <summary>
        /// Stops both watchers and drops them. Their handlers also check the sender against the
        /// fields, so an event still in flight from a stopped watcher is ignored.
        /// </summary>
        public void OnScanStop()
        {
            try
            {
                if (_advertisementWatcher != null)
                {
                    _advertisementWatcher.Received -= AdvertisementWatcher_Received;
                    _advertisementWatcher.Stop();
                    _advertisementWatcher = null;
                }
                if (_deviceWatcher != null)
                {
                    _deviceWatcher.Added -= DeviceWatcher_Added;
                    _deviceWatcher.Updated -= DeviceWatcher_Updated;
                    _deviceWatcher.Stopped -= DeviceWatcher_Stopped;
                    _deviceWatcher.Stop();
                    _deviceWatcher = null;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The game asked to let the device go: it leaves the table first, so no reconnect runs,
        /// then its handlers are detached and its services and the device are released.
        /// </summary>
        public void OnDeviceDisConnect(string deviceId)
        {
            if (!UsedBle || !BleDeviceDic.ContainsKey(deviceId))
                return;
            try
            {
                var bleDevice = BleDeviceDic[deviceId];
                BleDeviceDic.TryRemove(deviceId, out _);
                bleDevice.IsDisConnected = true;
                bleDevice.ConnectedDevice = false;

                bleDevice.GattCharacteristics.ToList().ForEach(characteristic => characteristic.ValueChanged -= Characteristic_ValueChanged);
                bleDevice.GattCharacteristics.Clear();
                bleDevice.GattDeviceServices.ToList().ForEach(service => service.Dispose());
                bleDevice.GattDeviceServices.Clear();

                if (bleDevice.bluetoothLEDevice != null)
                {
                    bleDevice.bluetoothLEDevice.ConnectionStatusChanged -= BluetoothDevice_ConnectionStatusChanged;
                    bleDevice.bluetoothLEDevice.Dispose();
                    bleDevice.bluetoothLEDevice = null;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }
    }
}
