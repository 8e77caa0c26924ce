// Stand-in for Xam.Plugin.DeviceInfo, which the registry does not serve.
// The device is this machine: it reports this machine's own name, platform and version.
using System;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Model { get; }

        PlatformID Platform { get; }

        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new MachineDeviceInfo();

        class MachineDeviceInfo : IDeviceInfo
        {
            public string Model => Environment.MachineName;

            public PlatformID Platform => Environment.OSVersion.Platform;

            public string Version => Environment.OSVersion.Version.ToString();
        }
    }
}
