// Stand-in for Unity (UnityEngine.PlayerPrefs), written from its callers: kept in PlayerPrefs.txt under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        /// <summary>
        /// Unity keeps prefs in a platform store such as the registry or a plist; here each key is
        /// one line of PlayerPrefs.txt holding a type tag, the key and the value, separated by
        /// tabs, with backslashes, tabs and line breaks escaped.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        /// <summary>
        /// Host-only: drops the cache so the next access rereads the file from the current
        /// persistentDataPath.
        /// </summary>
        internal static void Forget()
        {
            lock (FileLock)
            {
                values = null;
            }
        }

        private static readonly object FileLock = new object();

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3)
                            {
                                continue;
                            }
                            string key = Unescape(parts[1]);
                            string raw = Unescape(parts[2]);
                            if (parts[0] == "f")
                            {
                                values[key] = float.Parse(raw, CultureInfo.InvariantCulture);
                            }
                            else if (parts[0] == "i")
                            {
                                values[key] = int.Parse(raw, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                values[key] = raw;
                            }
                        }
                    }
                }
                return values;
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i] == 'r' ? '\r' : s[i]);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (FileLock)
            {
                return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        /// <summary>
        /// Rewrites the whole file on every set, where Unity holds changes until Save or quit.
        /// </summary>
        private static void Set(string key, object value)
        {
            lock (FileLock)
            {
                Values[key] = value;
                Write();
            }
        }

        private static void Write()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is float ? "f" : pair.Value is int ? "i" : "s";
                string raw = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : pair.Value is int n ? n.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(raw)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);

        public static void SetInt(string key, int value) => Set(key, value);

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);

        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);

        public static void DeleteKey(string key)
        {
            lock (FileLock)
            {
                if (Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void Save()
        {
            lock (FileLock)
            {
                Write();
            }
        }
    }
}
