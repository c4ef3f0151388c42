/*
 * Holds the league table and maps a trophy count to a league. Leagues are read from the cached
 * Leagues.txt on Awake outside the loading scene, or downloaded, cached and parsed through ReadXML
 * with ParseLeagues as the parser. GetLeagueForTrophyCount then scans leagueList in order.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace PixelStarships
{
    public class LeagueManager : SingletonManager<LeagueManager>
    {

        public List<League> leagueList = new List<League>();

        protected LeagueManager()
        {

        }

        void Awake()
        {
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "LoadingScene")
            {
                LoadLeagues(null);
            }
        }

        public void DownloadLeagues(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            // Needs both the current server language and a logged-in access token when the URL is
            // built.
            StartCoroutine(DownloadLeagues(Configuration.Instance.ServerUrl + "/LeagueService/ListLeagues2?languageKey=" + LocalizationManager.Instance.CurrentServerLanguage + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadLeagues(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
                // del is called without a null check on failure, and leagueList keeps its previous
                // contents.
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("Leagues.txt", w.text);

                // Cleared only after a successful reply, so ParseLeagues refills it from empty.
                leagueList.Clear();
                ReadXML(url, del, w.text, "Leagues", ParseLeagues, failAction);
            }
        }

        private void ParseLeague(string xml)
        {
            var league = PSObject.Deserialize<League>(xml);
            Debug.Log(league.ToString() + leagueList.Count);
            leagueList.Add(league);
        }

        private void ParseLeagues(string xml)
        {
            var container = LeagueContainer.LoadFromText(xml);

            foreach (var league in container.leagues)
            {
                Debug.Log(league.ToString() + leagueList.Count);
                leagueList.Add(league);
            }

            // Queued to the main thread because PlayerPrefs is a Unity API meant to run there.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("LeagueVersion", (float)SystemManager.Instance.settings.LeagueVersion);
            });
        }

        public void LoadLeagues(SimpleManager.DownloadDelegate del)
        {
            //load xml from file
            leagueList.Clear();
            this.ReadXML(Configuration.Instance.ServerUrl + "/LeagueService/ListLeagues?accessToken=" + UserManager.Instance.userLogin.accessToken, del, LoadXML("Leagues.txt"), "Leagues", ParseLeagues);
        }

        /// <summary>
        /// Bounds are inclusive at both ends: a league with MinTrophy 1000 and MaxTrophy 1999
        /// matches both 1000 and 1999; the first match in list order wins, and a count outside
        /// every range gives null.
        /// </summary>
        public League GetLeagueForTrophyCount(int trophy)
        {
            foreach (var league in leagueList.ToArray())
            {
                if (league.MinTrophy <= trophy && league.MaxTrophy >= trophy)
                    return league;
            }

            return null;
        }
    }
}
