// Stand-in for Xamarin.Essentials' platform part: only the members the app and the phone stand-in call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>Key/value settings kept in preferences.json in the phone's data folder (PHONE_DATA_DIR).</summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        internal static string DataDirectory =>
            Environment.GetEnvironmentVariable("PHONE_DATA_DIR") is string d && d.Length > 0 ? d
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".garberex-phone");

        static string FilePath => Path.Combine(DataDirectory, "preferences.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null) values.Remove(key); else values[key] = value;
                Directory.CreateDirectory(DataDirectory);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>The installed package's version: that of the app's entry assembly (the phone hosts the app).</summary>
        public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);
        public static string VersionString => Version.ToString(3);
        public static void ShowSettingsUI() => Console.WriteLine("Phone: opens the app's system settings");
    }

    /// <summary>Records each version the app started with (Track), as the platform's version tracking does.</summary>
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        static bool firstLaunchForCurrentVersion;

        public static void Track()
        {
            var versions = new List<string>((Preferences.Get(VersionsKey, "") ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries));
            firstLaunchForCurrentVersion = !versions.Contains(AppInfo.VersionString);
            if (firstLaunchForCurrentVersion)
            {
                versions.Add(AppInfo.VersionString);
                Preferences.Set(VersionsKey, string.Join("|", versions));
            }
        }

        public static bool IsFirstLaunchForCurrentVersion => firstLaunchForCurrentVersion;
    }
}
