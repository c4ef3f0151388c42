/*
 * Holds the research design catalogue and the player's research records, and answers lookups over
 * them. Each list is filled by a coroutine that fetches XML with WWW and passes any network error
 * straight to the caller's delegate. On success it clears the list and passes the text and a parse
 * method, which appends the deserialized objects, to ReadXML. Designs are also saved with SaveXml
 * so that LoadResearchDesigns can rebuild the list from that file without a request. Player
 * researches are only ever fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class ResearchManager : SingletonManager<ResearchManager>
    {
        public List<ResearchDesign> researchDesignList = new List<ResearchDesign>();
        public List<Research> researches = new List<Research>();

        protected ResearchManager()
        {
        }

        /// <summary>
        /// Linear search over a ToArray snapshot. The first record whose ResearchDesignId matches
        /// wins, and null means no match.
        /// </summary>
        public Research GetResearch(int researchDesignId)
        {
            foreach (var research in researches.ToArray())
            {
                if (research.ResearchDesignId == researchDesignId)
                    return research;
            }
            return null;
        }

        public ResearchDesign GetResearchDesignById(int researchDesignId)
        {
            foreach (var researchDesign in researchDesignList.ToArray())
            {
                if (researchDesign.ResearchDesignId == researchDesignId)
                    return researchDesign;
            }
            return null;
        }

        /// <summary>
        /// Among completed researches whose design has the given type, keeps the one with the
        /// largest design Argument. The strict comparison keeps the earlier of equal values, so
        /// Arguments 1, 3, 3 return the first 3. Records without a design are skipped, and null
        /// comes back when none qualify.
        /// </summary>
        public Research GetHighestCompletedResearchOfType(ResearchDesignType type)
        {
            Research highest = null;
            foreach (var research in researches.ToArray())
            {
                ResearchDesign design = research.ResearchDesign;
                if (research.ResearchState == ResearchState.Completed && design != null && design.ResearchDesignType == type && (highest == null || design.Argument > highest.ResearchDesign.Argument))
                    highest = research;
            }
            return highest;
        }

        public void DownloadResearchDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadResearchDesigns(Configuration.Instance.ServerUrl + "/ResearchService/ListAllResearchDesigns", del, failAction));
        }

        private IEnumerator DownloadResearchDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("ResearchDesigns.txt", w.text);

                // Parsing appends with AddRange, so the old entries must go first or a repeated
                // download would list every design twice.
                researchDesignList.Clear();
                ReadXML(url, del, w.text, "ResearchDesigns", ParseResearchDesigns, failAction);
            }
        }

        private void ParseResearchDesigns(string xml)
        {
            researchDesignList.AddRange(PSObject.DeserializeList<ResearchDesign>(xml, "ResearchDesign"));

            // PlayerPrefs is a Unity API restricted to the main thread, so the version write is
            // queued with SendTaskToMainThread instead of being made directly in the parse
            // callback.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ResearchDesignVersion", (float)SystemManager.Instance.settings.ResearchDesignVersion);
            });
        }

        /// <summary>
        /// Rebuilds the list from the file saved by the download path. The URL is handed to ReadXML
        /// but no request is made here, and no failAction is given.
        /// </summary>
        public void LoadResearchDesigns(SimpleManager.DownloadDelegate del)
        {
            researchDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/ResearchService/ListAllResearchDesigns", del, LoadXML("ResearchDesigns.txt"), "ResearchDesigns", ParseResearchDesigns);
        }

        public void DownloadResearches(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadResearches(Configuration.Instance.ServerUrl + "/ResearchService/ListResearches?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadResearches(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Cleared only after a successful response, so a failed request leaves the
                // previous records in place.
                researches.Clear();
                ReadXML(url, del, w.text, "Researches", ParseResearches, failAction);
            }
        }

        private void ParseResearches(string xml)
        {
            researches.AddRange(PSObject.DeserializeList<Research>(xml, "Research"));
        }
    }
}
