/*
 * Watches the Bluetooth radio, scans for nearby devices, connects to them over GATT and reports
 * each step as a JSON message through SocketUtil. Init starts a background thread that polls the
 * radio every 3 seconds and keeps SupportBle and OpenBle current; scanning, connecting and writing
 * return early unless both are true. OnScanStart prunes unconnected entries and starts a device
 * watcher, which adds named endpoints to BleDeviceDic, and an advertisement watcher, which matches
 * advertisements to those entries by address, parses their data and, once both advertisement kinds
 * are seen, flags capabilities and announces the device. OnDeviceConnect stops scanning and
 * fetches GATT services for OnNotifyAsync, which subscribes to notify characteristics and keeps
 * the write characteristics that OnWriteCharaterictis sends commands through.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Radios;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Foundation;
using Windows.Storage.Streams;
using Newtonsoft.Json;


namespace DordeFen.Script
{
    public partial class BLEUtil
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the instance once even when several threads
        /// read Instance at the same time, so every caller shares one dictionary, one set of
        /// watchers and one radio subscription.
        /// </summary>
        private static readonly Lazy<BLEUtil> Lazy = new Lazy<BLEUtil>(() => new BLEUtil());

        public static BLEUtil Instance => Lazy.Value;

        /// <summary>
        /// Set only the first time the poll finds the radio On or Disabled, so its StateChanged
        /// handler is attached once however many polls follow.
        /// </summary>
        private Radio _bluetoothRadio;
        /// <summary>
        /// Replaced on every OnScanStart; the event handlers compare their sender with this field,
        /// so events from a watcher started by an earlier scan are ignored.
        /// </summary>
        private DeviceWatcher _deviceWatcher;
        private BluetoothLEAdvertisementWatcher _advertisementWatcher;

        /// <summary>
        /// Invoked with a device the first time it is judged connectable, right after its
        /// ScanedDevice message; it may be left null, which the ?.Invoke allows.
        /// </summary>
        private Action<BLEDevice> _scanDeviceCallback;
        public void SetScanDeviceCallback(Action<BLEDevice> scanDeviceCallback)
        {
            _scanDeviceCallback = scanDeviceCallback;
        }

        /// <summary>
        /// Runs BleStatusThreadParameter for the life of the process; as a background thread it
        /// does not keep the process alive on exit.
        /// </summary>
        private Thread _bleStatusThread;
        /// <summary>
        /// Keyed by the device id from the device watcher. Watcher, advertisement and GATT
        /// callbacks all read and write it on their own threads, so it is a concurrent dictionary.
        /// </summary>
        private ConcurrentDictionary<string, BLEDevice> BleDeviceDic { get; set; } = new ConcurrentDictionary<string, BLEDevice>();

        /// <summary>
        /// Set to true once a Bluetooth radio is seen; nothing in this class sets it back to false.
        /// </summary>
        private bool SupportBle { get; set; }
        /// <summary>
        /// Follows the radio state, from both the poll and the StateChanged handler; cleared when
        /// no Bluetooth radio is found.
        /// </summary>
        private bool OpenBle { get; set; }
        private bool UsedBle=> SupportBle && OpenBle;

        /// <summary>
        /// Call once: each call starts another polling thread. The first GetRadio only starts an
        /// asynchronous query, so SupportBle and OpenBle stay false until its Completed handler
        /// runs, and a scan or connect made right after Init returns early.
        /// </summary>
        public void Init()
        {
            GetRadio();

            _bleStatusThread = new Thread(BleStatusThreadParameter) { IsBackground = true };
            _bleStatusThread.Start();
        }

        /// <summary>
        /// Loops forever, re-querying the radio every 3000 ms; the first check therefore happens
        /// about 3 seconds after Init's own call.
        /// </summary>
        private void BleStatusThreadParameter(object obj)
        {
            while (true)
            {
                Thread.Sleep(3000);
                GetRadio();
            }
        }

        /// <summary>
        /// The query finishes on another thread, and the handler sends a status message only when
        /// UsedBle changes. For example, with the radio On and UsedBle false, OpenBle becomes true
        /// and true is reported; the next poll sees On with UsedBle true and sends nothing. When no
        /// Bluetooth radio exists at all, the else branch reports false on every poll.
        /// </summary>
        private void GetRadio()
        {
            var radio = Radio.GetRadiosAsync();
            radio.Completed = (info, status) =>
            {
                var one = info.GetResults().FirstOrDefault(i => i.Kind == RadioKind.Bluetooth);
                if (one != null)
                {
                    if (!SupportBle)
                    {
                        SupportBle = true;
                    }
                    // Scanning is stopped before OpenBle is cleared, while UsedBle still reads
                    // true.
                    if ((one.State == RadioState.Unknown || one.State == RadioState.Off) && UsedBle)
                    {
                        OnScanStop();

                        OpenBle = false;
                        SetBLEStatusAction(UsedBle);
                    }
                    // Disabled counts as open here as well as On, so the poll reports true for a
                    // disabled radio.
                    if ((one.State == RadioState.On || one.State == RadioState.Disabled) && !UsedBle)
                    {
                        if (_bluetoothRadio == null)
                        {
                            _bluetoothRadio = one;
                            _bluetoothRadio.StateChanged += BluetoothRadio_StateChanged;
                        }
                        OpenBle = true;
                        SetBLEStatusAction(UsedBle);
                    }
                }
                else
                {
                    OpenBle = false;
                    SetBLEStatusAction(UsedBle);
                }
            };
        }

        /// <summary>
        /// Unlike the poll, only On counts as open here, and a message is sent on every change
        /// whether or not UsedBle moved. While the radio stays Disabled, a later poll sets OpenBle
        /// back to true.
        /// </summary>
        private void BluetoothRadio_StateChanged(Radio sender, object args)
        {
            OpenBle = sender.State == RadioState.On;
            SetBLEStatusAction(UsedBle);
        }


        /// <summary>
        /// Order matters: unconnected entries are pruned, the old watchers are stopped, then new
        /// ones start. The advertisement watcher starts first, but its handler returns while the
        /// dictionary is empty, so advertisements only count once the device watcher has added an
        /// entry for that address.
        /// </summary>
        public void OnScanStart()
        {
            if (!UsedBle)
                return;

            // The keys are copied with ToList before entries are removed. Connected devices are
            // kept, so a rescan does not drop them.
            BleDeviceDic.Keys.ToList().ForEach(key =>
            {
                if (!BleDeviceDic[key].ConnectedDevice)
                {
                    BleDeviceDic.TryRemove(key, out _);
                }
            });

            if (!UsedBle)
                return;

            // Stops the previous watchers and then blocks the calling thread for 250 ms before new
            // ones are created.
            OnScanStop();
            Thread.Sleep(250);

            _advertisementWatcher = new BluetoothLEAdvertisementWatcher();
            _advertisementWatcher.Received += AdvertisementWatcher_Received;
            // Active scanning asks devices for scan responses; the Received handler judges a
            // device only after it has seen both a connectable undirected advertisement and a scan
            // response.
            _advertisementWatcher.ScanningMode = BluetoothLEScanningMode.Active;
            _advertisementWatcher.Start();

            // The Added handler reads the device address and signal strength from this list by the
            // same property names.
            string[] requestedProperties =
            {
                "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.SignalStrength",
                "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.DeviceManufacturer",
                "System.Devices.ModelName", "System.Devices.Manufacturer"
            };

            // Association endpoints matching this protocol id are enumerated; each endpoint id
            // becomes a BleDeviceDic key, and the advertisement handler later recovers the address
            // from that id.
            _deviceWatcher = DeviceInformation.CreateWatcher("(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")", requestedProperties, DeviceInformationKind.AssociationEndpoint);

            // Updated and Stopped are subscribed but their handlers do nothing.
            _deviceWatcher.Added += DeviceWatcher_Added;
            _deviceWatcher.Updated += DeviceWatcher_Updated;
            _deviceWatcher.Stopped += DeviceWatcher_Stopped;
            _deviceWatcher.Start();
        }


        /// <summary>
        /// async void: callers cannot await it, so it returns at its first await and any exception
        /// is caught and logged here. On GATT success the entry is marked connected, status 1 is
        /// reported and notification setup starts; on failure status 2 is reported and the device
        /// object is disposed. Each call also adds a ConnectionStatusChanged subscription on the
        /// device object it gets.
        /// </summary>
        public async void OnDeviceConnect(string deviceId)
        {
            if (!UsedBle || !BleDeviceDic.ContainsKey(deviceId))
                return;

            // Scanning is stopped before connecting.
            OnScanStop();
            try
            {
                var bleDevice = BleDeviceDic[deviceId];

                // If FromIdAsync yields null, the handler registration below throws and the catch
                // only logs it, so no DeviceConnect message is sent.
                var bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(deviceId);
                bleDevice.bluetoothLEDevice = bluetoothLeDevice;

                // The entry is put back after each await: a scan started while waiting (the game's
                // restore sends ScanStart right after DeviceConnectByStartGame) drops entries that
                // are not connected yet.
                BleDeviceDic[deviceId] = bleDevice;
                BleDeviceDic[deviceId].bluetoothLEDevice.ConnectionStatusChanged +=
                    BluetoothDevice_ConnectionStatusChanged;

                var gatt = await BleDeviceDic[deviceId].bluetoothLEDevice.GetGattServicesAsync();
                BleDeviceDic[deviceId] = bleDevice;
                if (gatt.Status == GattCommunicationStatus.Success)
                {
                    // ConnectedDevice protects this entry from the pruning in OnScanStart.
                    BleDeviceDic[deviceId].ConnectedDevice = true;
                    BleDeviceDic[deviceId].GattDeviceServices = gatt.Services.ToList();

                    // true with false maps to ConnectStatus 1 in SetDeviceConnectAction.
                    SetDeviceConnectAction(BleDeviceDic[deviceId], true, false);
                    // Not awaited; OnNotifyAsync catches and logs its own exceptions.
                    OnNotifyAsync(BleDeviceDic[deviceId].UUID);
                }
                else
                {
                    // false with false maps to ConnectStatus 2.
                    SetDeviceConnectAction(BleDeviceDic[deviceId], false, false);

                    BleDeviceDic[deviceId].bluetoothLEDevice.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Lets a device id be connected without a scan: when the id is unknown, a bare entry
        /// holding only UUID is added so OnDeviceConnect's ContainsKey check passes. The UsedBle
        /// check is left to OnDeviceConnect, so the bare entry stays in the dictionary even when
        /// the radio is off, until a scan prunes it.
        /// </summary>
        public void OnDeviceConnectByStartGame(string deviceId)
        {
            if (!BleDeviceDic.ContainsKey(deviceId))
            {
                BleDeviceDic[deviceId] = new BLEDevice() { UUID = deviceId };
            }
            OnDeviceConnect(deviceId);

        }


        /// <summary>
        /// Picks one path per call: the Wahoo characteristic if supportWahoo is set and it was
        /// found, else the FTMS characteristic under the same terms, else the FEC characteristic. A
        /// flag whose characteristic is null falls through to the next path. Nothing is sent unless
        /// the device reports Connected. Parse errors are not caught and fault the returned Task.
        /// </summary>
        public async Task OnWriteCharaterictis(string deviceId, string sendMessage,bool supportWahoo,bool supportFTMS)
        {
            if (!UsedBle || !BleDeviceDic.ContainsKey(deviceId))
                return;

            if (BleDeviceDic[deviceId].bluetoothLEDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                if (supportWahoo && BleDeviceDic[deviceId].WahooWriteCharacteristic != null)
                {
                    // The whole message is converted by the helper; on this path the Notify
                    // configuration is written before the value, and the value is written only if
                    // that configuration write succeeds.
                    var sendCommand = CommonUtil.StringToByteArrayFastest(sendMessage);
                    var configResult = await BleDeviceDic[deviceId].WahooWriteCharacteristic
                        .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

                    if (configResult.Status == GattCommunicationStatus.Success)
                    {
                        await BleDeviceDic[deviceId].WahooWriteCharacteristic
                            .WriteValueAsync(sendCommand.AsBuffer());
                    }
                    sendCommand = null;
                }
                else if (supportFTMS&& BleDeviceDic[deviceId].FTMSWriteCharacteristic != null)
                {
                    // On the FTMS path, the buffer made from "00" is sent after its own Notify
                    // configuration write, before the command built from sendMessage.
                    var sendCommand = CommonUtil.StringToByteArrayFastest("00");
                    var configResult = await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                        .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                    if (configResult.Status == GattCommunicationStatus.Success)
                    {
                        await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                            .WriteValueAsync(sendCommand.AsBuffer());
                    }

                    System.Console.WriteLine(sendMessage);


                    // The first two characters pick the command; the rest is its argument. A
                    // message with no known prefix is converted whole, prefix included.
                    if (sendMessage.StartsWith("11"))
                    {
                        // float.Parse uses the invariant culture, so the decimal separator is
                        // always a dot. A malformed value throws out of this Task.
                        var sendValue = float.Parse(sendMessage.Substring(2), CultureInfo.InvariantCulture);

                        // float divided by a double is computed in double and the cast truncates
                        // toward zero. For "115": 5 / 0.01 gives 500 = 0x01F4, so byte 3 is 0xF4
                        // and byte 4 is 0x01, low byte first.
                        var cmd = (int)(sendValue / 0.01);

                        var finalCmd = new byte[7];

                        finalCmd[0] = 0x11;

                        finalCmd[1] = 0x00;
                        finalCmd[2] = 0x00;

                        finalCmd[3] = (byte)(cmd);
                        finalCmd[4] = (byte)(cmd >> 8);

                        // Bytes 5 and 6 are fixed for every "11" command.
                        finalCmd[5] = 0x28;
                        finalCmd[6] = 0x2D;

                        configResult = await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                        .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (configResult.Status == GattCommunicationStatus.Success)
                        {
                            await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                               .WriteValueAsync(finalCmd.AsBuffer());
                        }
                        finalCmd = null;
                    }
                    else if (sendMessage.StartsWith("05"))
                    {
                        // int.Parse uses the current culture and throws on non-numeric text. For
                        // "05150": 150 = 0x96 gives {0x05, 0x96, 0x00}; only the low 16 bits of
                        // larger values are sent.
                        var sendValue = int.Parse(sendMessage.Substring(2));
                        var finalCmd = new byte[3];
                        finalCmd[0] = 0x05;
                        finalCmd[1] = (byte)(sendValue);
                        finalCmd[2] = (byte)(sendValue >> 8);

                        configResult = await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                       .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (configResult.Status == GattCommunicationStatus.Success)
                        {
                            await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                               .WriteValueAsync(finalCmd.AsBuffer());
                        }
                        finalCmd = null;
                    }
                    else if (sendMessage.StartsWith("04"))
                    {
                        // ushort.Parse limits the argument to 0 to 65535 and throws outside it.
                        // For "04300": 300 = 0x012C gives {0x04, 0x2C, 0x01}.
                        var sendValue = ushort.Parse(sendMessage.Substring(2));
                        var finalCmd = new byte[3];
                        finalCmd[0] = 0x04;
                        finalCmd[1] = (byte)(sendValue);
                        finalCmd[2] = (byte)(sendValue >> 8);

                        configResult = await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                       .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (configResult.Status == GattCommunicationStatus.Success)
                        {
                            await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                               .WriteValueAsync(finalCmd.AsBuffer());
                        }
                        finalCmd = null;
                    }
                    else
                    {
                        // Every other FTMS message goes out as the helper's conversion of the full
                        // string.
                        var finalCmd = CommonUtil.StringToByteArrayFastest(sendMessage);
                        configResult = await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                        .WriteClientCharacteristicConfigurationDescriptorWithResultAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                        if (configResult.Status == GattCommunicationStatus.Success)
                        {
                            await BleDeviceDic[deviceId].FTMSWriteCharacteristic
                               .WriteValueAsync(finalCmd.AsBuffer());
                        }
                        finalCmd = null;
                    }

                    sendCommand = null;
                }
                else if (BleDeviceDic[deviceId].FECWriteCharacteristic != null)
                {
                    // The FEC path writes the converted message directly, with no Notify
                    // configuration write first.
                    var sendCommand = CommonUtil.StringToByteArrayFastest(sendMessage);

                    await BleDeviceDic[deviceId].FECWriteCharacteristic
                        .WriteValueAsync(sendCommand.AsBuffer());

                    sendCommand = null;
                }
            }
        }

        /// <summary>
        /// Runs after a GATT connect and again on every Connected status change. Only services
        /// whose UUID matches one of the six constants are walked; in each, write characteristics
        /// are remembered on the entry and notify characteristics are subscribed and switched to
        /// Notify. After each await the entry is checked again, because a scan or removal can drop
        /// it while waiting.
        /// </summary>
        private async Task OnNotifyAsync(string uuid)
        {
            if (!UsedBle || !BleDeviceDic.ContainsKey(uuid))
                return;
            try
            {
                // Cleared first so repeated runs for one device do not pile up entries in the
                // list.
                BleDeviceDic[uuid].GattCharacteristics.Clear();
                var serviceDeviceList = BleDeviceDic[uuid].GattDeviceServices;
                var services = serviceDeviceList.Where(v =>
                    v.Uuid.ToString() == BleDeviceConstant.FecServiceUuid ||
                    v.Uuid.ToString() == BleDeviceConstant.FtmsServiceUuid ||
                    v.Uuid.ToString() == BleDeviceConstant.PowerServiceUuid ||
                    v.Uuid.ToString() == BleDeviceConstant.HeartServiceUuid ||
                    v.Uuid.ToString() == BleDeviceConstant.SpeedCadenceServiceUuid ||
                    v.Uuid.ToString() == BleDeviceConstant.ActiveServiceUuid).ToList();
                foreach (var s in services)
                {
                    var result = await s.GetCharacteristicsAsync();
                    if (BleDeviceDic.ContainsKey(uuid) && result.Status == GattCommunicationStatus.Success)
                    {
                        foreach (var characteristics in result.Characteristics)
                        {
                            // A service holding more than one matching write characteristic leaves
                            // the last one found.
                            if (characteristics.Uuid.ToString().ToLower() == BleDeviceConstant.FecWriteUuid)
                                BleDeviceDic[uuid].FECWriteCharacteristic = characteristics;
                            if (characteristics.Uuid.ToString().ToLower() == BleDeviceConstant.WahooWriteUuid)
                                BleDeviceDic[uuid].WahooWriteCharacteristic = characteristics;

                            if (characteristics.Uuid.ToString().ToLower() == BleDeviceConstant.FTMSWriteUuid)
                                BleDeviceDic[uuid].FTMSWriteCharacteristic = characteristics;

                            if (characteristics.Uuid.ToString() == BleDeviceConstant.FecNotifyUuid ||
                                   characteristics.Uuid.ToString() == BleDeviceConstant.FTMSIndoorBikeDataNotifyUuid ||
                                   characteristics.Uuid.ToString() == BleDeviceConstant.PowerNotifyUuid ||
                                   characteristics.Uuid.ToString() == BleDeviceConstant.HeartNotifyUuid ||
                                   characteristics.Uuid.ToString() == BleDeviceConstant.SpeedCadenceNotifyUuid ||
                                   characteristics.Uuid.ToString() == BleDeviceConstant.ActiveNotifyUuid
                                )
                            {
                                BleDeviceDic[uuid].GattCharacteristics.Add(characteristics);
                                // The handler is attached before the Notify check so values are
                                // received as soon as notifications are enabled.
                                BleDeviceDic[uuid].GattCharacteristics.Last().ValueChanged +=
                                    Characteristic_ValueChanged;

                                var deviceDescriptor =
                                    await BleDeviceDic[uuid].GattCharacteristics.Last()
                                        .ReadClientCharacteristicConfigurationDescriptorAsync();
                                // The Notify write happens only when the descriptor read failed or
                                // shows a value other than Notify, so a characteristic already
                                // notifying is left as it is.
                                if (BleDeviceDic.ContainsKey(uuid) && (deviceDescriptor.Status != GattCommunicationStatus.Success ||
                                                                        deviceDescriptor
                                                                            .ClientCharacteristicConfigurationDescriptor !=
                                                                        GattClientCharacteristicConfigurationDescriptorValue.Notify))
                                {
                                    // Fire-and-forget: Completed is given an empty handler and the
                                    // loop goes on without waiting for the write.
                                    BleDeviceDic[uuid].GattCharacteristics.Last()
                                        .WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify).Completed = (info, status) => { };
                                    if (BleDeviceDic.ContainsKey(uuid) &&
                                        BleDeviceDic[uuid].GattCharacteristics.Last().Uuid.ToString() == BleDeviceConstant.ActiveNotifyUuid)
                                    {
                                        // Sent to the ActiveNotifyUuid characteristic after its
                                        // Notify write is started.
                                        byte[] b = { 0x30, (byte)2 };
                                        BleDeviceDic[uuid].GattCharacteristics.Last()
                                            .WriteValueAsync(b.AsBuffer());
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // Events from a watcher replaced by a later scan are ignored.
            if (sender == _deviceWatcher)
            {
                // Unnamed endpoints are skipped, and a device that was already recorded keeps its
                // first values. A signal strength reported without a value is recorded as
                // zero.
                if (args.Name != "" && !BleDeviceDic.ContainsKey(args.Id))
                {
                    BleDeviceDic.TryAdd(args.Id, new BLEDevice()
                    {
                        UUID = args.Id,
                        Name = args.Name,
                        Rssi = Convert.ToInt32(args.Properties["System.Devices.Aep.SignalStrength"]),
                        DeviceAddress = (string)args.Properties["System.Devices.Aep.DeviceAddress"]
                    });
                }
            }
        }

        /// <summary>
        /// Updates such as a new signal strength or name are not copied into BleDeviceDic.
        /// </summary>
        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
        }

        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
        }

        /// <summary>
        /// Runs for every advertisement while scanning. The sender is matched to an entry whose id,
        /// taking its second '-'-separated part with the colons removed, converts to the advertised
        /// address. An id without a '-' throws, and the catch drops that advertisement. A device is
        /// evaluated once both advertisement kinds have been seen and until it is judged
        /// connectable, so it is announced at most once per scan.
        /// </summary>
        private void AdvertisementWatcher_Received(BluetoothLEAdvertisementWatcher sender,BluetoothLEAdvertisementReceivedEventArgs args)
        {
            try
            {
                if (BleDeviceDic.Count == 0)
                    return;

                // Searches every key for each advertisement, so the cost grows with the number of
                // recorded devices.
                var key = BleDeviceDic.Keys.ToList().Find(value =>
                    CommonUtil.StringToULong(value.Split('-')[1].Replace(":", "")) == args.BluetoothAddress);

                if (key != null && sender == _advertisementWatcher)
                {
                    if (args.AdvertisementType == BluetoothLEAdvertisementType.ConnectableUndirected ||
                        args.AdvertisementType == BluetoothLEAdvertisementType.ScanResponse)
                    {
                        // Each flag stays set once seen, so the two kinds may arrive in either
                        // order and across separate advertisements.
                        if (args.AdvertisementType == BluetoothLEAdvertisementType.ConnectableUndirected)
                        {
                            BleDeviceDic[key].DiscoverAdvertisementConnectableUndirected = true;
                        }
                        else
                        {
                            BleDeviceDic[key].DiscoverAdvertisementScanResponse = true;
                        }
                        AnalysisAdvertisement(key, args.Advertisement.DataSections);
                        if (!BleDeviceDic[key].ConnectableDevice && BleDeviceDic[key].DiscoverAdvertisementConnectableUndirected  && BleDeviceDic[key].DiscoverAdvertisementScanResponse)
                        {
                            var manubyte = BleDeviceDic[key].ManufacturerByteData;
                            // At least 12 bytes are needed because indexes up to 11 are read.
                            // BitConverter.ToInt16 takes the first array element as the low byte
                            // on little-endian Windows, so bytes {0x6B, 0x00} give 107. The
                            // single-byte fields are paired with a zero high byte, so each equals
                            // its byte value from 0 to 255.
                            if (manubyte != null && manubyte.Length >= 12)
                            {
                                try
                                {
                                    var devType = BitConverter.ToInt16(new[] { manubyte[2], manubyte[3] }, 0);
                                    if (devType == 107 || devType == 255)
                                    {
                                        BleDeviceDic[key].Model = BitConverter.ToInt16(new[] { manubyte[7], manubyte[8] }, 0);
                                        // This pair is taken as byte 4 then byte 3, so byte 4 is
                                        // the low byte.
                                        BleDeviceDic[key].DeviceNum = BitConverter.ToInt16(new[] { manubyte[4], manubyte[3] }, 0);
                                        BleDeviceDic[key].TransType = BitConverter.ToInt16(new[] { manubyte[6], (byte)0 }, 0);
                                        BleDeviceDic[key].HardwareVersion = BitConverter.ToInt16(new[] { manubyte[9], (byte)00 }, 0);
                                        BleDeviceDic[key].Major = BitConverter.ToInt16(new[] { manubyte[10], (byte)0 }, 0);
                                        BleDeviceDic[key].Minor = BitConverter.ToInt16(new[] { manubyte[11], (byte)0 }, 0);
                                        if (manubyte.Length > 12)
                                        {
                                            //子型号
                                            BleDeviceDic[key].SubModel = manubyte[12];
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Needs service data and the FTMS service UUID among the advertised
                            // services. Each test turns a value into text: bytes 0 and 1 as a
                            // little-endian hex value, then the bit strings reversed so index 0 is
                            // the least significant bit. Trace: {0x26, 0x18, 0x01, 0x20, 0x00}
                            // gives "1826", bit 0 of 0x01 is set and bit 5 of 0x0020 is set, so
                            // SupportFtms becomes true.
                            var ftmsbyte = BleDeviceDic[key].FtmsManuByteData;
                            if (ftmsbyte != null && ftmsbyte.Length != 0 && BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.FtmsServiceUuid))
                            {
                                try
                                {
                                    if (Convert.ToString((ushort)((0 ^ ftmsbyte[1]) << 8 ^ ftmsbyte[0]), 16) == "1826"
                                        && Convert.ToString(ftmsbyte[2], 2).PadLeft(8, '0').ToCharArray().Reverse().ToArray()[0] == '1'
                                        && Convert.ToString((ushort)((0 ^ ftmsbyte[4]) << 8 ^ ftmsbyte[3]), 2).PadLeft(16, '0').ToCharArray().Reverse().ToArray()[5] == '1')
                                    {
                                        BleDeviceDic[key].SupportFtms = true;
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                            // These name prefixes set FTMS and spinning support whatever the
                            // advertised data holds.
                            if (BleDeviceDic[key].Name.StartsWith("BTM20") || BleDeviceDic[key].Name.StartsWith("SMB1") || BleDeviceDic[key].Name.StartsWith("FS-"))
                            {
                                BleDeviceDic[key].SupportFtms = true;
                                BleDeviceDic[key].SupportSpinning = true;
                            }
                            if (BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.PowerServiceUuid))
                            {
                                // The Wahoo flag needs both the power service and one of these
                                // name substrings, checked case-insensitively; it also sets FEC
                                // support.
                                if (BleDeviceDic[key].Name.ToLower().Contains("wahoo") || BleDeviceDic[key].Name.ToLower().Contains("kickr"))
                                {
                                    BleDeviceDic[key].SupportWahoo = true;
                                    BleDeviceDic[key].SupportFec = true;
                                }
                            }
                            if (BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.FecServiceUuid))
                            {
                                BleDeviceDic[key].SupportFec = true;
                            }
                            if (BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.PowerServiceUuid))
                            {
                                BleDeviceDic[key].SupportPower = true;
                            }
                            if (BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.HeartServiceUuid))
                            {
                                BleDeviceDic[key].SupportHeart = true;
                            }
                            if (BleDeviceDic[key].ServiceUuids.Contains(BleDeviceConstant.SpeedCadenceServiceUuid))
                            {
                                BleDeviceDic[key].SupportSpeedCadence = true;
                            }
                            // A device with no capability stays unannounced and is checked again
                            // on each later advertisement. Once ConnectableDevice is set, the
                            // evaluation block is skipped until OnScanStart prunes the entry.
                            if (BleDeviceDic[key].SupportWahoo || BleDeviceDic[key].SupportFtms || BleDeviceDic[key].SupportFec || BleDeviceDic[key].SupportPower || BleDeviceDic[key].SupportHeart || BleDeviceDic[key].SupportSpeedCadence)
                            {
                                BleDeviceDic[key].ConnectableDevice = true;

                                SetDeviceScanAction(BleDeviceDic[key]);

                                _scanDeviceCallback?.Invoke(BleDeviceDic[key]);
                            }
                        }

                    }
                }
            }
            catch(Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Keeps ConnectedDevice in step with the link. On a disconnect, ConnectStatus 2 is
        /// reported and a reconnect started while ReloadConnectCount is below 5; at 5,
        /// ConnectStatus 0 is reported and no retry follows. Trace: counts 0 to 4 each retry and
        /// increment, so the sixth disconnect is final. Nothing here resets the count.
        /// </summary>
        private void BluetoothDevice_ConnectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            try
            {
                if (!BleDeviceDic.ContainsKey(sender.DeviceId))
                    return;

                BleDeviceDic[sender.DeviceId].ConnectedDevice = sender.ConnectionStatus == BluetoothConnectionStatus.Connected;
                switch (sender.ConnectionStatus)
                {
                    case BluetoothConnectionStatus.Disconnected:
                        {
                            SetDeviceConnectAction(BleDeviceDic[sender.DeviceId], sender.ConnectionStatus == BluetoothConnectionStatus.Connected,(BleDeviceDic[sender.DeviceId].ReloadConnectCount>=5));
                            if (BleDeviceDic[sender.DeviceId].ReloadConnectCount < 5)
                            {
                                // OnDeviceConnect returns at its first await, so the count is
                                // incremented right after the attempt starts.
                                OnDeviceConnect(sender.DeviceId);
                                BleDeviceDic[sender.DeviceId].ReloadConnectCount++;
                            }
                        }
                        break;
                    case BluetoothConnectionStatus.Connected:
                        {
                            // Not awaited; notification setup runs again on each reconnect.
                            OnNotifyAsync(sender.DeviceId);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        [Obsolete]
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // A value from a device no longer in BleDeviceDic unsubscribes this handler and
            // disposes its service and device.
            if (!BleDeviceDic.ContainsKey(sender.Service.Device.DeviceId))
            {
                sender.ValueChanged -= Characteristic_ValueChanged;
                sender.Service.Dispose();
                sender.Service.Device.Dispose();
            }
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out var data);

            // Bytes become uppercase hex with the dashes removed, for example {0x00, 0x5A} giving
            // "005A".
            var dataString = BitConverter.ToString(data).Replace("-", "");
            // A characteristic that matches none of the branches below forwards nothing; only the
            // branches call SetCharacteristicAction.
            var type = "FecNotifyUUID";

            if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.FecNotifyUuid)
            {
                type = "FecNotifyUUID";

                var timeStamp = GetTimeStamp();
                // Each notify type of each device is throttled to one forwarded value per 1000 ms.
                // Values inside the window are dropped, not queued.
                if (timeStamp - _notifyTimes.GetValueOrDefault(sender.Service.Device.DeviceId + type) >= 1000)
                {
                    _notifyTimes[sender.Service.Device.DeviceId + type] = timeStamp;
                    SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
                }
            }
            else if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.FTMSIndoorBikeDataNotifyUuid)
            {
                type = "FTMSIndoorBikeDataNotifyUuid";
                var timeStamp = GetTimeStamp();
                if (timeStamp - _notifyTimes.GetValueOrDefault(sender.Service.Device.DeviceId + type) >= 1000)
                {
                    _notifyTimes[sender.Service.Device.DeviceId + type] = timeStamp;
                    SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
                }
            }
            else if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.PowerNotifyUuid)
            {
                type = "PowerNotifyUUID";

                var timeStamp = GetTimeStamp();
                if (timeStamp - _notifyTimes.GetValueOrDefault(sender.Service.Device.DeviceId + type) >= 1000)
                {
                    _notifyTimes[sender.Service.Device.DeviceId + type] = timeStamp;
                    SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
                }
            }
            else if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.HeartNotifyUuid)
            {
                type = "HeartNotifyUUID";
                var timeStamp = GetTimeStamp();
                if (timeStamp - _notifyTimes.GetValueOrDefault(sender.Service.Device.DeviceId + type) >= 1000)
                {
                    _notifyTimes[sender.Service.Device.DeviceId + type] = timeStamp;
                    SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
                }
            }
            else if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.SpeedCadenceNotifyUuid)
            {
                type = "SpeedCadenceNotifyUUID";

                var timeStamp = GetTimeStamp();
                if (timeStamp - _notifyTimes.GetValueOrDefault(sender.Service.Device.DeviceId + type) >= 1000)
                {
                    _notifyTimes[sender.Service.Device.DeviceId + type] = timeStamp;
                    SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
                }
            }
            else if (sender.Uuid.ToString().ToLower() == BleDeviceConstant.ActiveNotifyUuid)
            {
                type = "ActiveNotifyUUID";
                // Active notify values are forwarded on every change, with no throttle.
                SetCharacteristicAction(sender.Service.Device.DeviceId, type, dataString);
            }
        }

        #region UUID
        /// <summary>
        /// The last forwarding time of each device and notify type (device id + type name), so two
        /// devices of one kind are throttled apart.
        /// </summary>
        private readonly ConcurrentDictionary<string, long> _notifyTimes = new ConcurrentDictionary<string, long>();
        #endregion

        #region 时间戳
        /// <summary>
        /// Milliseconds since the Unix epoch in UTC; the epoch's unspecified Kind does not affect
        /// the subtraction, and Convert.ToInt64 rounds the fractional milliseconds to the nearest
        /// whole value.
        /// </summary>
        public static long GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }
        #endregion

        #region 广播

        /// <summary>
        /// Reads each advertisement data section by the low byte of its type. Types 0x02 and 0x03
        /// are read as two-byte UUIDs, 0x07 as sixteen-byte UUIDs, 0x16 as FTMS service data and
        /// 0xFF as manufacturer data. UUIDs are stored in Guid's default lowercase dashed form
        /// without duplicates, matching the constants that the Received handler checks with
        /// Contains. A parse error here propagates to that handler's catch.
        /// </summary>
        private void AnalysisAdvertisement(string key, IList<BluetoothLEAdvertisementDataSection> advertisementDataSections)
        {
            if (!advertisementDataSections.Any() || !BleDeviceDic.ContainsKey(key))
                return;
            advertisementDataSections.ToList().ForEach(section =>
            {
                CryptographicBuffer.CopyToByteArray(section.Data, out var data);

                if ((section.DataType & 0xff) == 0x2)
                {
                    for (var i = 0; i < data.Length; i += 2)
                    {
                        // Bytes arrive low byte first, so each pair is reversed before it becomes
                        // hex: {0x26, 0x18} becomes "1826", which is formatted into BaseUuid to
                        // make a full UUID.
                        var newBytes = data.Skip(i).Take(2).ToArray();
                        Array.Reverse(newBytes);
                        var uuid = Guid.ParseExact(string.Format(BleDeviceConstant.BaseUuid, BitConverter.ToString(newBytes).Replace("-", "")), "D");
                        if (!BleDeviceDic[key].ServiceUuids.Contains(uuid.ToString()))
                        {
                            BleDeviceDic[key].ServiceUuids.Add(uuid.ToString());
                        }
                    }
                }
                else if ((section.DataType & 0xff) == 0x3)
                {
                    for (var i = 0; i < data.Length; i += 2)
                    {
                        var newBytes = data.Skip(i).Take(2).ToArray();
                        Array.Reverse(newBytes);
                        var uuid = Guid.ParseExact(string.Format(BleDeviceConstant.BaseUuid,
                            BitConverter.ToString(newBytes).Replace("-", "")), "D");
                        if (!BleDeviceDic[key].ServiceUuids.Contains(uuid.ToString()))
                        {
                            BleDeviceDic[key].ServiceUuids.Add(uuid.ToString());
                        }
                    }
                }
                else if ((section.DataType & 0xff) == 0x7)
                {
                    for (var i = 0; i < data.Length; i += 16)
                    {
                        // The whole sixteen-byte chunk is reversed and parsed as 32 hex digits
                        // with format "N".
                        var newBytes = data.Skip(i).Take(16).ToArray();
                        Array.Reverse(newBytes);
                        var uuid = Guid.ParseExact(BitConverter.ToString(newBytes).Replace("-", ""), "N");
                        if (!BleDeviceDic[key].ServiceUuids.Contains(uuid.ToString()))
                        {
                            BleDeviceDic[key].ServiceUuids.Add(uuid.ToString());
                        }
                    }
                }
                else if ((section.DataType & 0xff) == 0x16)
                {
                    // A later section of this type replaces both the bytes and their hex text.
                    BleDeviceDic[key].FtmsManuByteData = data;
                    BleDeviceDic[key].FtmsManuStringData = BitConverter.ToString(data).Replace("-", "");
                }

                else if ((section.DataType & 0xff) == 0xff)
                {
                    // Read by the Received handler once both advertisement kinds have been seen;
                    // the latest section wins.
                    BleDeviceDic[key].ManufacturerByteData = data;
                    BleDeviceDic[key].ManufacturerStringData = BitConverter.ToString(data).Replace("-", "");
                }
            });
        }

        #endregion



        /// <summary>
        /// Called on each radio transition, on every StateChanged, and on every poll that finds no
        /// Bluetooth radio.
        /// </summary>
        public void SetBLEStatusAction(bool status)
        {
            SocketUtil.Instance.SendMessage(JsonConvert.SerializeObject(new SocketMessageModel { MessageType = "BLEStatus", BLEStatus = status }));
        }

        public void SetDeviceScanAction(BLEDevice value)
        {
            // The device is serialised twice: ScanDeviceModel carries the device's JSON as a
            // string inside the outer message, so the receiver must parse it twice.
            SocketUtil.Instance.SendMessage(JsonConvert.SerializeObject(new SocketMessageModel { MessageType = "ScanedDevice", ScanDeviceModel = JsonConvert.SerializeObject(value) }));
        }

        /// <summary>
        /// status true always gives 1; false with disStatus gives 0; false without it gives 2. The
        /// class sends 1 after GATT success, 2 after a GATT failure or a disconnect with retries
        /// left, and 0 once five retries are used up.
        /// </summary>
        public void SetDeviceConnectAction(BLEDevice device, bool status,bool disStatus)
        {
            int _status = 1;
            if (!status && disStatus)
            {
                _status = 0;
            }
            if(!status && !disStatus)
            {
                _status = 2;
            }
            SocketUtil.Instance.SendMessage(JsonConvert.SerializeObject(new SocketMessageModel { MessageType = "DeviceConnect", ScanDeviceModel = JsonConvert.SerializeObject(device), ConnectStatus = _status }));
        }

        /// <summary>
        /// data is the uppercase hex text built in Characteristic_ValueChanged, and type is one of
        /// its notify type names.
        /// </summary>
        public void SetCharacteristicAction(string deviceId, string type, string data)
        {
            SocketUtil.Instance.SendMessage(JsonConvert.SerializeObject(new SocketMessageModel { MessageType = "Charaterictis", DeviceId = deviceId, CharaterictisType = type, CharaterictisTypeData = data }));
        }
    }
}
