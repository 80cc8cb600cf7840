// Stand-in for the Unity engine: SystemInfo describing this machine.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string deviceModel => Environment.MachineName;
        /// <summary>
        /// These are fixed values, a Desktop device and a null graphics device with 0 MB, unlike
        /// Unity, which reports the real hardware.
        /// </summary>
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceUniqueIdentifier => "local-device-" + Environment.MachineName;
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static bool supportsImageEffects => true;
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }
}
