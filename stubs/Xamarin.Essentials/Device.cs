// Stand-in for the Xamarin.Essentials package: the device's platform, screen and folders, set by the host.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>An operating system, compared by name.</summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? "Unknown";
    }

    /// <summary>The device the app runs on (the host may set another platform).</summary>
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
    }

    /// <summary>The screen.</summary>
    public static class DeviceDisplay
    {
        private static bool _keepScreenOn;

        /// <summary>Raised when <see cref="KeepScreenOn"/> changes.</summary>
        public static event Action Changed;

        public static bool KeepScreenOn
        {
            get => _keepScreenOn;
            set
            {
                _keepScreenOn = value;
                Changed?.Invoke();
            }
        }
    }

    /// <summary>The app's folders, under <see cref="Root"/>; each is created when asked for.</summary>
    public static class FileSystem
    {
        /// <summary>The app's storage (the host may move it).</summary>
        public static string Root { get; set; } = Path.Combine(Path.GetTempPath(), "ralnelia-data");

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(Root, "cache")).FullName;

        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Root, "files")).FullName;
    }
}
