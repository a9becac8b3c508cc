// Stand-in for the Xam.Plugins.Settings package (no registry here serves it): the phone's key-value
// store, kept in a small file so that values persist across restarts. PROJET11_SETTINGS names the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        void AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static string FilePath => Environment.GetEnvironmentVariable("PROJET11_SETTINGS")
                ?? Path.Combine(AppContext.BaseDirectory, "settings.txt");

            static Dictionary<string, string> Read() => File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();

            public string GetValueOrDefault(string key, string defaultValue)
                => Read().TryGetValue(key, out var value) ? value : defaultValue;

            public void AddOrUpdateValue(string key, string value)
            {
                var values = Read();
                values[key] = value;
                File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
            }
        }
    }
}
