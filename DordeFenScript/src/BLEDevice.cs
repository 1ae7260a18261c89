using Newtonsoft.Json;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DordeFen.Script
{
    /// <summary>
    /// 蓝牙设备数据解析的model
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class BLEDevice
    {
        /// <summary>
        /// Device启动广播
        /// </summary>
        [JsonIgnore]
        public bool DiscoverAdvertisementConnectableUndirected = false;
        /// <summary>
        /// JsonIgnore members hold runtime WinRT objects and flags kept out of the JSON sent to the
        /// game.
        /// </summary>
        [JsonIgnore]
        public bool DiscoverAdvertisementScanResponse = false;
        /// <summary>
        /// Device对象
        /// </summary>
        [JsonIgnore]
        public BluetoothLEDevice bluetoothLEDevice;
        /// <summary>
        /// GattServices集合
        /// </summary>
        [JsonIgnore]
        public List<GattDeviceService> GattDeviceServices = new List<GattDeviceService>();
        /// <summary>
        /// GattCharacteristics集合
        /// </summary>
        [JsonIgnore]
        public List<GattCharacteristic> GattCharacteristics = new List<GattCharacteristic>();

        /// <summary>
        /// Device写属性
        /// </summary>
        [JsonIgnore]
        public GattCharacteristic FECWriteCharacteristic = null;
        /// <summary>
        /// Device写属性
        /// </summary>
        [JsonIgnore]
        public GattCharacteristic WahooWriteCharacteristic = null;
        /// <summary>
        /// Device写属性
        /// </summary>
        [JsonIgnore]
        public GattCharacteristic FTMSWriteCharacteristic = null;
        /// <summary>
        /// 额外广播包中的制造信息
        /// </summary>
        [JsonIgnore]
        public bool ReadFtmsManuData = false;
        /// <summary>
        /// 设备主动断开
        /// </summary>
        [JsonIgnore]
        public bool IsDisConnected = false;
        /// <summary>
        /// 当前过来的paire可以连接
        /// </summary>
        [JsonIgnore]
        public bool ConnectableDevice = false;

        /// <summary>
        /// 设备已经连接
        /// </summary>
        public bool ConnectedDevice = false;
        /// <summary>
        /// 重连次数
        /// </summary>
        public int ReloadConnectCount = 0;
        /// <summary>
        /// Fields without JsonIgnore are serialized under OptOut, so renaming them changes the JSON
        /// the game receives.
        /// </summary>
        public string UUID;
        public string Name;
        /// <summary>
        /// Rssi值
        /// </summary>
        public int Rssi;
        /// <summary>
        /// 蓝牙Mac地址
        /// </summary>
        public string DeviceAddress;
        /// <summary>
        /// 制造商的Byte数据
        /// </summary>
        public byte[] ManufacturerByteData;
        /// <summary>
        /// 制造商的String数据
        /// </summary>
        public string ManufacturerStringData;
        /// <summary>
        /// FtmsManufacturer的Byte数据
        /// </summary>
        public byte[] FtmsManuByteData;
        /// <summary>
        /// FtmsManufacturer的String数据
        /// </summary>
        public string FtmsManuStringData;
        /// <summary>
        /// Device产品Model
        /// </summary>
        public int Model;
        /// <summary>
        /// Device编号
        /// </summary>
        public int DeviceNum;
        /// <summary>
        /// Device无线传输形式
        /// </summary>
        public int TransType;
        /// <summary>
        /// Device硬件版本
        /// </summary>
        public int HardwareVersion;
        /// <summary>
        /// Device主要版本
        /// </summary>
        public int Major;
        /// <summary>
        /// Device小版本
        /// </summary>
        public int Minor;
        /// <summary>
        /// Device子Model
        /// </summary>
        public int SubModel;
        /// <summary>
        /// Device是否支持SPINNING
        /// </summary>
        public bool SupportSpinning;
        /// <summary>
        /// 是否支持wahoo
        /// </summary>
        public bool SupportWahoo;
        /// <summary>
        /// 是否支持ftms
        /// </summary>
        public bool SupportFtms;
        /// <summary>
        /// Device是否支持FEC设备类型
        /// </summary>
        public bool SupportFec;
        /// <summary>
        /// Power设备类型
        /// </summary>
        public bool SupportPower;
        /// <summary>
        /// Heart设备类型
        /// </summary>
        public bool SupportHeart;
        /// <summary>
        /// SpeedCadence设备类型
        /// </summary>
        public bool SupportSpeedCadence;
        /// <summary>
        /// Device的广播Service
        /// </summary>
        public List<string> ServiceUuids = new List<string>();
    }
}
