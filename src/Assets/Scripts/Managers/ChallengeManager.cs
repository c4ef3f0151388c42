/*
 * Keeps the list of challenge designs and sends the player's challenge requests to the server. The
 * list is filled either by a download, whose text is also saved to ChallengeDesigns.txt, or from
 * that saved file; both paths clear the list and hand the text to ReadXML with
 * ParseChallengeDesigns as the parser. CurrentChallenge and GetChallengeDesignById only read the
 * list, so they return null until a load has filled it. Joining, cancelling and loading updates go
 * through PostChallengeAction, while CreateChallengeBattle posts on its own so that its reply can
 * set the battle manager's current battle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class ChallengeManager : SingletonManager<ChallengeManager>
    {
        /// <summary>
        /// Filled by ParseChallengeDesigns; the download and the load from file each clear it
        /// first.
        /// </summary>
        public List<ChallengeDesign> challengeDesignList = new List<ChallengeDesign>();

        /// <summary>
        /// The not-yet-ended challenge with the earliest end, or null when the list is empty or
        /// every design has ended.
        /// </summary>
        public ChallengeDesign CurrentChallenge
        {
            get
            {
                DateTime now = Singleton<SharedManager>.Instance.CurrentTime();
                ChallengeDesign current = null;
                // Walks a copy made by ToArray, so a change to the list during the loop does not
                // break it.
                foreach (var challengeDesign in challengeDesignList.ToArray())
                {
                    // Example: at 12:00, designs ending 10:00, 14:00 and 18:00 give 14:00, because
                    // 10:00 has ended and 18:00 ends later. A design ending exactly now counts as
                    // ended, since the test is strictly greater.
                    if (challengeDesign.EndDate > now && (current == null || challengeDesign.EndDate < current.EndDate))
                        current = challengeDesign;
                }
                return current;
            }
        }

        protected ChallengeManager()
        {
        }

        /// <summary>
        /// Linear search returning the first design with the id, or null if none matches or the
        /// list is not loaded yet.
        /// </summary>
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
            PostChallengeAction("/ChallengeService/JoinChallenge", "challengeDesignId", challengeDesignId, completeAction);
        }

        /// <summary>
        /// Posts through its own coroutine rather than PostChallengeAction, because the reply may
        /// hold a battle that has to be parsed into the battle manager.
        /// </summary>
        public void CreateChallengeBattle(int challengeDesignId, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("challengeDesignId", challengeDesignId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            // A waiting player hears of the match on the user's own channel (BattleMatched), even with the chat never opened.
            SingletonManager<PusherManager>.Instance.SubscribeToChannel("private-" + UserManager.Instance.user.Id, "message");
            StartCoroutine(CreateChallengeBattle(new WWW(Configuration.Instance.ServerUrl + "/ChallengeService/CreateChallengeBattle", form), completeAction));
        }

        private IEnumerator CreateChallengeBattle(WWW w, Action<ServerMessage> completeAction)
        {
            yield return w;

            BattleManager battleManager = SingletonManager<BattleManager>.Instance;
            // Cleared before the reply is checked, so an error or a reply without a battle leaves
            // it null rather than keeping an older battle.
            battleManager.currentBattle = null;
            string error = ErrorOf(w);
            if (error != null)
            {
                completeAction(new ServerMessage(error));
            }
            else
            {
                // A successful reply without a Battle element still reports null (success) to
                // completeAction; callers tell the two cases apart by whether currentBattle is
                // set.
                if (w.text.Contains("<Battle "))
                {
                    battleManager.currentBattle = battleManager.ParseBattle(w.text);
                }
                completeAction(null);
            }
        }

        public void CancelChallenge(int challengeDesignId, Action<ServerMessage> completeAction)
        {
            PostChallengeAction("/ChallengeService/CancelChallenge", "challengeDesignId", challengeDesignId, completeAction);
        }

        public void CancelChallengeLoading(int battleId)
        {
            PostChallengeAction("/ChallengeService/CancelChallengeLoading", "battleId", battleId, null);
        }

        public void UpdateChallengeLoading(int battleId, int percent)
        {
            // The percent goes in the query string, while the battle id goes in the form.
            PostChallengeAction("/ChallengeService/UpdateChallengeLoading?percent=" + percent, "battleId", battleId, null);
        }

        private void PostChallengeAction(string action, string idName, int id, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField(idName, id);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            if (completeAction == null)
            {
                completeAction = delegate(ServerMessage error)
                {
                    if (error != null)
                    {
                        Debug.LogWarning(action + ": " + error.Message);
                    }
                };
            }
            SingletonManager<ShipManager>.Instance.PostShipAction(action, form, completeAction);
        }

        public void DownloadChallengeDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadChallengeDesigns(Configuration.Instance.ServerUrl + "/ChallengeService/ListChallengeDesigns", del, failAction));
        }

        private IEnumerator DownloadChallengeDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // On a network error the delegate gets success false, and the list keeps its earlier
            // contents.
            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Saved before parsing so that LoadChallengeDesigns can read the same text later
                // without a download.
                SaveXml("ChallengeDesigns.txt", w.text);

                challengeDesignList.Clear();
                ReadXML(url, del, w.text, "ChallengeDesigns", ParseChallengeDesigns, failAction);
            }
        }

        /// <summary>
        /// Appends to the list rather than replacing it, which is why both callers clear it first.
        /// The PlayerPrefs write is sent to the main thread, because Unity's PlayerPrefs must be
        /// used there.
        /// </summary>
        private void ParseChallengeDesigns(string xml)
        {
            challengeDesignList.AddRange(PSObject.DeserializeList<ChallengeDesign>(xml, "ChallengeDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ChallengeDesignVersion", (float)SystemManager.Instance.settings.ChallengeDesignVersion);
            });
        }

        /// <summary>
        /// Parses the copy saved by the last download. The URL is only passed on to ReadXML; this
        /// method starts no request.
        /// </summary>
        public void LoadChallengeDesigns(SimpleManager.DownloadDelegate del)
        {
            challengeDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/ChallengeService/ListChallengeDesigns", del, LoadXML("ChallengeDesigns.txt"), "ChallengeDesigns", ParseChallengeDesigns);
        }
    }
}
