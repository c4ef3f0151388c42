/*
 * Holds the server's Setting object, which other managers read (for example for the sprite and
 * training versions they save). DownloadSettings requests the latest settings for the current
 * server language and, once ReadXML accepts a Setting answer, replaces settings with the parsed
 * object.
 */
using System.Collections;
using UnityEngine;

namespace PixelStarships
{
    public class SystemManager : SingletonManager<SystemManager>
    {
        public Setting settings = new Setting();

        public void DownloadSettings(SimpleManager.DownloadDelegate del)
        {
            StartCoroutine(DownloadSettings(Configuration.Instance.ServerUrl + "/SettingService/GetLatestVersion?languageKey=" + LocalizationManager.Instance.CurrentServerLanguage, del));
        }

        private IEnumerator DownloadSettings(string url, SimpleManager.DownloadDelegate del)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error);
                // On a network error settings keeps its previous value, and del gets success false
                // with no failAction.
                del(w.url, w.error, false);
            }
            else
            {
                ReadXML(url, del, w.text, "Setting", xml => settings = PSObject.Deserialize<Setting>(xml));
            }
        }
    }
}
