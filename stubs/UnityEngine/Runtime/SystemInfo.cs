// Stand-in for UnityEngine.SystemInfo and DeviceType (Unity engine runtime): reports the Windows 10 desktop
// the game is built for, with this machine's processor count and name.
using System;

namespace UnityEngine
{
    public enum DeviceType
    {
        Desktop = 3
    }

    public sealed class SystemInfo
    {
        /// <summary>
        /// Most values here are fixed text and numbers, where Unity reads them from the running
        /// machine; only deviceName and processorCount come from this machine.
        /// </summary>
        public static string operatingSystem { get { return "Windows 10  (10.0.0) 64bit"; } }
        public static string deviceModel { get { return "System Product Name (System manufacturer)"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int systemMemorySize { get { return 16384; } }
        public static string graphicsDeviceName { get { return "Standard Display Adapter"; } }
        public static string graphicsDeviceVersion { get { return "Direct3D 11.0 [level 11.1]"; } }
        public static int graphicsMemorySize { get { return 2048; } }
        public static string processorType { get { return "Intel64 Family 6 Model 158 Stepping 10"; } }
        public static int processorFrequency { get { return 3000; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static float batteryLevel { get { return -1f; } }
    }
}
