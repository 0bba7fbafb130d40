// Engine stand-in: UnityEngine.PlayerPrefs, kept in a JSON file under Application.persistentDataPath and written on
// every change, so that what one start sets the next start reads.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> _values;
        private static string _loadedFrom;

        private static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, FileName);
                if (_values == null || _loadedFrom != file)
                {
                    _loadedFrom = file;
                    _values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return _values;
            }
        }

        /// <summary>
        /// Unity keeps changes in memory until Save or quit; here every Set rewrites the file.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
