// Stand-in for Plugin.DeviceInfo: the id, model, platform and version of the machine the host
// runs on.
using System;
using System.Runtime.InteropServices;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Id => Environment.MachineName;
        public string Model => RuntimeInformation.OSDescription;
        public PlatformID Platform => Environment.OSVersion.Platform;
        public string Version => Environment.OSVersion.Version.ToString();
    }
}
