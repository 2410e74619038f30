// Stand-in for Xam.Plugin.DeviceInfo: the device id is made once and kept in the app's data folder.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    internal class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                var file = Path.Combine(folder, "device-id");
                if (!File.Exists(file))
                {
                    // The plug-in reads Android's device id. This one is random and kept in a
                    // file.
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
