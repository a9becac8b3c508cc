// Stand-in for the Xam.Plugin.DeviceInfo package (no registry here serves it): this machine is the device.
using System;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfo Current { get; } = new DeviceInfo();
    }

    public class DeviceInfo
    {
        public string Id => Environment.MachineName;
    }
}
