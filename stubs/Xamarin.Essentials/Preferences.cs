// Stands in for Xamarin.Essentials.Preferences and SecureStorage: key/value pairs kept in JSON files in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    internal class JsonStore
    {
        readonly string _fileName;
        string _path;
        Dictionary<string, string> _values;

        public JsonStore(string fileName) { _fileName = fileName; }

        // Reloads when the data folder changed since the last use.
        Dictionary<string, string> Values()
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, _fileName);
            if (_values == null || path != _path)
            {
                _path = path;
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
            }
            return _values;
        }

        void Save()
        {
            File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }

        public string Get(string key) { lock (this) return Values().TryGetValue(key, out var v) ? v : null; }
        public bool Contains(string key) { lock (this) return Values().ContainsKey(key); }
        public void Set(string key, string value) { lock (this) { Values()[key] = value; Save(); } }
        public bool Remove(string key) { lock (this) { var removed = Values().Remove(key); Save(); return removed; } }
        public void Clear() { lock (this) { Values().Clear(); Save(); } }
    }

    public static class Preferences
    {
        static readonly JsonStore Store = new JsonStore("preferences.json");

        public static bool ContainsKey(string key) => Store.Contains(key);
        public static void Remove(string key) => Store.Remove(key);
        public static void Clear() => Store.Clear();

        public static string Get(string key, string defaultValue) => Store.Contains(key) ? Store.Get(key) : defaultValue;
        public static bool Get(string key, bool defaultValue) => bool.TryParse(Store.Get(key), out var v) ? v : defaultValue;
        public static int Get(string key, int defaultValue) => int.TryParse(Store.Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static DateTime Get(string key, DateTime defaultValue) =>
            DateTime.TryParse(Store.Get(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var v) ? v : defaultValue;

        public static void Set(string key, string value)
        {
            if (value == null) Store.Remove(key); else Store.Set(key, value);
        }
        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Store.Set(key, value.ToString("o", CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON rather than encrypted with the platform keystore as
        /// Essentials SecureStorage does, and outside Windows only the owner-only file mode set in
        /// Save guards them.
        /// </summary>
        static readonly JsonStore Store = new JsonStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
