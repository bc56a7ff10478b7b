// Stand-in for Xamarin.Essentials.Preferences (the served package only throws here): key/value
// settings kept in a file in the app's folder, so they outlive a restart as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "preferences.txt");

        static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Select(line => line.Split(new[] { '\t' }, 2)).Where(pair => pair.Length == 2)
                .GroupBy(pair => pair[0]).ToDictionary(group => group.Key, group => group.Last()[1]);
        }

        public static bool ContainsKey(string key) => Read().ContainsKey(key);

        public static string Get(string key, string defaultValue) => Read().TryGetValue(key, out string value) ? value : defaultValue;

        public static void Set(string key, string value)
        {
            Dictionary<string, string> values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }
}
