using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class ChallengeManager : SingletonManager<ChallengeManager>
    {
        public List<ChallengeDesign> challengeDesignList = new List<ChallengeDesign>();

        public ChallengeDesign CurrentChallenge
        {
            get
            {
                DateTime now = Singleton<SharedManager>.Instance.CurrentTime();
                ChallengeDesign current = null;
                foreach (var challengeDesign in challengeDesignList.ToArray())
                {
                    if (challengeDesign.EndDate > now && (current == null || challengeDesign.EndDate < current.EndDate))
                        current = challengeDesign;
                }
                return current;
            }
        }

        protected ChallengeManager()
        {
        }

        public ChallengeDesign GetChallengeDesignById(int challengeDesignId)
        {
            foreach (var challengeDesign in challengeDesignList.ToArray())
            {
                if (challengeDesign.ChallengeDesignId == challengeDesignId)
                    return challengeDesign;
            }
            return null;
        }

        public void JoinChallenge(int challengeDesignId, Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[Challenge]");
        }

        public void CreateChallengeBattle(int challengeDesignId, Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[Challenge]");
        }

        public void CancelChallenge(int challengeDesignId, Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[Challenge]");
        }

        public void CancelChallengeLoading(int battleId)
        {
            throw new System.NotImplementedException("[Challenge]");
        }

        public void UpdateChallengeLoading(int battleId, int percent)
        {
            throw new System.NotImplementedException("[Challenge]");
        }

        public void DownloadChallengeDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadChallengeDesigns(Configuration.Instance.ServerUrl + "/ChallengeService/ListChallengeDesigns", del, failAction));
        }

        private IEnumerator DownloadChallengeDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (w.error != string.Empty)
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("ChallengeDesigns.txt", w.text);

                challengeDesignList.Clear();
                ReadXML(url, del, w.text, "ChallengeDesigns", ParseChallengeDesigns, failAction);
            }
        }

        private void ParseChallengeDesigns(string xml)
        {
            challengeDesignList.AddRange(PSObject.DeserializeList<ChallengeDesign>(xml, "ChallengeDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ChallengeDesignVersion", (float)SystemManager.Instance.settings.ChallengeDesignVersion);
            });
        }

        public void LoadChallengeDesigns(SimpleManager.DownloadDelegate del)
        {
            challengeDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/ChallengeService/ListChallengeDesigns", del, LoadXML("ChallengeDesigns.txt"), "ChallengeDesigns", ParseChallengeDesigns);
        }
    }
}
