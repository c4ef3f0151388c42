/*
 * Holds achievement designs and the logged-in user's achievements, both filled from server XML.
 * Designs come either from a download, which also writes the raw response to
 * AchievementDesigns.txt, or from that saved file via LoadAchievementDesigns. Both routes clear
 * the list and parse through ParseAchievementDesigns, which records the current design version in
 * PlayerPrefs. Achievements are only downloaded, using the login's access token, so userLogin must
 * be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AchievementManager : SingletonManager<AchievementManager>
    {
        public List<AchievementDesign> achievementDesignList = new List<AchievementDesign>();
        public List<Achievement> achievements = new List<Achievement>();

        protected AchievementManager()
        {
        }

        /// <summary>
        /// Picks, for every RootAchievementDesignId, the design with the smallest
        /// AchievementDesignId. Example: designs 7, 3 and 5 sharing root 1 yield only design 3.
        /// Iterating a ToArray copy keeps the foreach valid if the list changes meanwhile. The
        /// result follows dictionary order, not id order.
        /// </summary>
        public List<AchievementDesign> GetLowestAchievementDesigns()
        {
            var lowest = new Dictionary<int, AchievementDesign>();
            foreach (var design in achievementDesignList.ToArray())
            {
                AchievementDesign current;
                if (!lowest.TryGetValue(design.RootAchievementDesignId, out current) || design.AchievementDesignId < current.AchievementDesignId)
                    lowest[design.RootAchievementDesignId] = design;
            }
            return new List<AchievementDesign>(lowest.Values);
        }

        public void DownloadAchievementDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadAchievementDesigns(Configuration.Instance.ServerUrl + "/AchievementService/ListAchievementDesigns", del, failAction));
        }

        private IEnumerator DownloadAchievementDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Saved before parsing, under the same name that LoadAchievementDesigns reads
                // back.
                SaveXml("AchievementDesigns.txt", w.text);

                achievementDesignList.Clear();
                ReadXML(url, del, w.text, "AchievementDesigns", ParseAchievementDesigns, failAction);
            }
        }

        private void ParseAchievementDesigns(string xml)
        {
            achievementDesignList.AddRange(PSObject.DeserializeList<AchievementDesign>(xml, "AchievementDesign"));

            // PlayerPrefs is Unity API that must run on the main thread, so the version write is
            // queued there instead of being done directly in this parse callback.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("AchievementDesignVersion", (float)SystemManager.Instance.settings.AchievementDesignVersion);
            });
        }

        public void LoadAchievementDesigns(SimpleManager.DownloadDelegate del)
        {
            achievementDesignList.Clear();
            // The service URL is passed, but nothing is fetched here; only the saved file's text
            // is parsed.
            ReadXML(Configuration.Instance.ServerUrl + "/AchievementService/ListAchievementDesigns", del, LoadXML("AchievementDesigns.txt"), "AchievementDesigns", ParseAchievementDesigns);
        }

        public void DownloadAchievements(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadAchievements(Configuration.Instance.ServerUrl + "/AchievementService/ListAchievementsOfAUser?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadAchievements(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                achievements.Clear();
                ReadXML(url, del, w.text, "Achievements", ParseAchievements, failAction);
            }
        }

        private void ParseAchievements(string xml)
        {
            achievements.AddRange(PSObject.DeserializeList<Achievement>(xml, "Achievement"));
        }
    }
}
