// Stand-in for the SmartLocalization plug-in, written from its callers: reads Resources/Localization/<language>.txt lines key=value.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager : MonoBehaviour
    {
        private static LanguageManager instance;
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
                }
                return instance;
            }
        }

        public void ChangeLanguage(string languageKey)
        {
            texts.Clear();
            string path = Path.Combine(Application.dataPath, "Resources", "Localization", languageKey + ".txt");
            if (!File.Exists(path))
            {
                Debug.LogWarning("LanguageManager: no file " + path);
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
            }
        }

        public string GetTextValue(string key) => key != null && texts.TryGetValue(key, out string value) ? value : null;
    }
}
