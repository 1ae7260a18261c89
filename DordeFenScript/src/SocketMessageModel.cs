using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace DordeFen.Script
{
    /// <summary>
    /// 通过TCP传数据的结构
    /// 目前约定的消息类型：
    /// ScanStart：开始扫描
    /// ScanStop：结束扫描
    /// DeviceConnect：连接对应DeviceId的蓝牙设备
    /// DeviceConnectByStartGame:切换到比赛界面开始连接
    /// DeviceDisConnect：连接对应DeviceId的蓝牙设备
    /// WriteCharaterictis:写属性
    /// </summary>
    public class SocketMessageModel
    {
        /// <summary>
        /// 消息类型
        /// </summary>
        public string MessageType;
        /// <summary>
        /// 设备uuid
        /// </summary>
        public string DeviceId;
        /// <summary>
        /// 扫描的蓝牙设备
        /// </summary>
        public string ScanDeviceModel;
        /// <summary>
        /// 0 已连接 1 连接中 -1 未连接
        /// </summary>
        public int ConnectStatus;
        /// <summary>
        /// 是否开启蓝牙
        /// </summary>
        public bool BLEStatus;
        /// <summary>
        /// 属性表类型
        /// </summary>
        public string CharaterictisType;
        /// <summary>
        /// 属性表的数据
        /// </summary>
        public string CharaterictisTypeData;
        /// <summary>
        /// 是否支持wahoo写入  
        /// </summary>
        public bool SupportWahoo;
        /// <summary>
        /// 是否支持FTMS写入
        /// </summary>
        public bool SupportFTMS;
        /// <summary>
        /// 消息体
        /// </summary>
        public string SendMessage;
    }
}
