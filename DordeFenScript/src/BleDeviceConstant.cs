/*
 * Holds GATT service and characteristic identifiers as strings, grouped as services, notify
 * characteristics, write characteristics and one further service with its notify characteristic;
 * every identifier except the template is lowercased once during static initialisation.
 */
namespace DordeFen.Script
{
    /// <summary>
    /// 蓝牙常量类，储存蓝牙设备的Guid
    /// </summary>
    public static class BleDeviceConstant
    {
        /// <summary>
        /// Composite-format template where string.Format puts a four-hex-digit short id into {0} to
        /// form a full 128-bit identifier; unlike the fields below it keeps its uppercase letters.
        /// </summary>
        public static readonly string BaseUuid = "0000{0}-0000-1000-8000-00805F9B34FB";

        //服务
        public static readonly string FtmsServiceUuid = "00001826-0000-1000-8000-00805f9b34fb".ToLower();
        /// <summary>
        /// ToLower runs on the literal, so the stored value is lowercase; ordinal equality against
        /// these fields matches only lowercase text.
        /// </summary>
        public static readonly string FecServiceUuid = "6E40FEC1-B5A3-F393-E0A9-E50E24DCCA9E".ToLower();     //Power + Cadence + Speed + HR
        public static readonly string PowerServiceUuid = "00001818-0000-1000-8000-00805f9b34fb".ToLower();     //Power + Cadence + Speed
        public static readonly string HeartServiceUuid = "0000180D-0000-1000-8000-00805f9b34fb".ToLower();
        public static readonly string SpeedCadenceServiceUuid = "00001816-0000-1000-8000-00805f9b34fb".ToLower();     //Speed + Cadence

        //特征-注意
        public static readonly string FecNotifyUuid = "6E40FEC2-B5A3-F393-E0A9-E50E24DCCA9E".ToLower();        // Power + Cadence + Speed + HR 同上
        public static readonly string FTMSIndoorBikeDataNotifyUuid = "00002ad2-0000-1000-8000-00805f9b34fb".ToLower();
        public static readonly string PowerNotifyUuid = "00002A63-0000-1000-8000-00805f9b34fb".ToLower();//功率
        public static readonly string HeartNotifyUuid = "00002A37-0000-1000-8000-00805f9b34fb".ToLower();
        public static readonly string SpeedCadenceNotifyUuid = "00002A5B-0000-1000-8000-00805f9b34fb".ToLower();

        //特征Write
        public static readonly string FecWriteUuid = "6E40FEC3-B5A3-F393-E0A9-E50E24DCCA9E".ToLower();
        public static readonly string FTMSWriteUuid = "00002AD9-0000-1000-8000-00805f9b34fb".ToLower();
        public static readonly string WahooWriteUuid = "a026e005-0a7d-4ab3-97fa-f1500f9feb8b".ToLower();

        //特征-跳绳
        public static readonly string ActiveServiceUuid = "8ce5EE01-0a4d-11e9-ab14-d663bd873d93".ToLower();
        /// <summary>
        /// The service and its notify characteristic differ only in the first group, like the three
        /// entries sharing the custom suffix above.
        /// </summary>
        public static readonly string ActiveNotifyUuid = "8ce5EE02-0a4d-11e9-ab14-d663bd873d93".ToLower();
    }
}
