// Stand-in for the Xamarin.Essentials package on a phone: what the device itself answers.
// The phone is an Android one running on this machine; its theme and position come from the
// settings PHONE_THEME (Light/Dark) and PHONE_LOCATION ("lat,lon"), its files live under
// PHONE_DATA_DIR (else the temporary folder).
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.name == right.name;

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => left.name != right.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && other.name == name;

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => Environment.OSVersion.Version;
    }

    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme =>
            string.Equals(Environment.GetEnvironmentVariable("PHONE_THEME"), "Dark", StringComparison.OrdinalIgnoreCase)
                ? AppTheme.Dark : AppTheme.Light;
    }

    public static class VersionTracking
    {
        // The app is the assembly of the running Application's type (the entry assembly before one
        // runs). CurrentVersion is its major.minor.build, CurrentBuild its revision.
        static Version AppVersion =>
            (Xamarin.Forms.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly()).GetName().Version;

        public static string CurrentVersion => AppVersion.ToString(3);

        public static string CurrentBuild => AppVersion.Revision.ToString(CultureInfo.InvariantCulture);
    }

    public static class FileSystem
    {
        public static string CacheDirectory
        {
            get
            {
                var dataDir = Environment.GetEnvironmentVariable("PHONE_DATA_DIR");
                var dir = string.IsNullOrEmpty(dataDir)
                    ? Path.Combine(Path.GetTempPath(), "dentatsukun-cache")
                    : Path.Combine(dataDir, "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        // The last known position is the one the setting gives; with none set there is no fix.
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("PHONE_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                return Task.FromResult<Location>(null);
            }
            var parts = setting.Split(',');
            return Task.FromResult(new Location
            {
                Latitude = double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture)
            });
        }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
    }

    public class PermissionException : Exception
    {
    }
}
