/*
 * Keeps mission designs and mission events, both parsed from one list downloaded from the server
 * and saved to MissionDesigns.txt, or read back from that saved copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class MissionManager : SingletonManager<MissionManager>
    {
        /// <summary>
        /// Cleared by the download and by the load before ParseMissionDesigns appends to it.
        /// </summary>
        public List<MissionDesign> missionDesignList = new List<MissionDesign>();
        /// <summary>
        /// Replaced with a new list on each parse rather than appended to.
        /// </summary>
        public List<MissionEvent> missionEventList = new List<MissionEvent>();

        protected MissionManager()
        {
        }

        public void DownloadMissionDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadMissionDesigns(Configuration.Instance.ServerUrl + "/MissionService/ListAllMissionDesigns", del, failAction));
        }

        private IEnumerator DownloadMissionDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // On a network error the delegate gets success false, and both lists keep their
            // earlier contents.
            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("MissionDesigns.txt", w.text);

                missionDesignList.Clear();
                ReadXML(url, del, w.text, "MissionDesigns", ParseMissionDesigns, failAction);
            }
        }

        /// <summary>
        /// Designs and events come from the same text. Designs are appended to the cleared list,
        /// while events replace the old list. The version write goes through the main thread, where
        /// Unity's PlayerPrefs must be used.
        /// </summary>
        private void ParseMissionDesigns(string xml)
        {
            missionDesignList.AddRange(PSObject.DeserializeList<MissionDesign>(xml, "MissionDesign"));
            missionEventList = PSObject.DeserializeList<MissionEvent>(xml, "MissionEvent");

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("MissionDesignVersion", (float)SystemManager.Instance.settings.MissionDesignVersion);
            });
        }

        /// <summary>
        /// Parses the copy saved by the last download; the URL is only passed on to ReadXML.
        /// </summary>
        public void LoadMissionDesigns(SimpleManager.DownloadDelegate del)
        {
            missionDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/MissionService/ListAllMissionDesigns", del, LoadXML("MissionDesigns.txt"), "MissionDesigns", ParseMissionDesigns);
        }
    }
}
