/*
 * Tracks the player's alliance and wraps the alliance web service. Update polls every frame. When
 * a different user object with a login appears, it fetches that user's alliance into
 * playerAlliance and AllianceMenuPanel.alliance. List queries go through DownloadList and Read,
 * which deserialize XML into a typed list and call back with an empty list after a transport
 * error. Membership changes, leaving and editing are form posts through PostAction, which appends
 * the access token; JoinAlliance and DonateCharacter build their own requests and add the token
 * themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AllianceManager : SingletonManager<AllianceManager>
    {
        public delegate void DownloadAllianceMembersDelegate(List<User> members);
        public delegate void DownloadAlliancesDelegate(List<Alliance> alliances);
        public delegate void LeaveAllianceDelegate();

        /// <summary>
        /// Invoked after a successful LeaveAlliance, following the caller's own delegate.
        /// </summary>
        public AllianceManager.LeaveAllianceDelegate leaveAllianceDelegate;
        public Alliance playerAlliance;

        /// <summary>
        /// The user whose alliance was last requested. It is compared by reference, so the fetch
        /// happens once per user object rather than every frame.
        /// </summary>
        private User loadedUser;

        protected AllianceManager()
        {
        }

        private void Update()
        {
            // Load the player's alliance whenever another player logs in
            User user = SingletonManager<UserManager>.Instance.user;
            // Nothing is done until both the user and its login exist, since the request needs the
            // access token.
            if (user == null || SingletonManager<UserManager>.Instance.userLogin == null || user == loadedUser)
            {
                return;
            }
            loadedUser = user;
            // Cleared at once so the menu never shows the previous user's alliance while the new
            // one loads. Users with AllianceId 0 keep it null.
            AllianceMenuPanel.alliance = null;
            if (user.AllianceId != 0)
            {
                StartCoroutine(DownloadPlayerAlliance(Configuration.Instance.ServerUrl + "/AllianceService/GetAlliance?allianceId=" + user.AllianceId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, user));
            }
        }

        private IEnumerator DownloadPlayerAlliance(string url, User user)
        {
            WWW w = new WWW(url);

            yield return w;

            List<Alliance> alliances = new List<Alliance>();
            Read(w, "Alliance", alliances, delegate
            {
                // The response is applied only if exactly one alliance came back, the same user is
                // still current and the ids match. A late reply for an earlier user is therefore
                // dropped.
                if (alliances.Count == 1 && user == loadedUser && alliances[0].AllianceId == user.AllianceId)
                {
                    playerAlliance = alliances[0];
                    // Relies on enum order: applicants and lower values get playerAlliance but no
                    // menu entry.
                    if (user.AllianceMembership > AllianceMembership.Applicant)
                    {
                        AllianceMenuPanel.alliance = playerAlliance;
                    }
                }
            });
        }

        public void SetMembership(int userId, string membership, SimpleManager.DownloadDelegate del = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("userId", userId);
            form.AddField("membershipName", membership);
            StartCoroutine(PostAction("SetMembership", form, del));
        }

        /// <summary>
        /// Parses an enum name case-insensitively, so "member" gives Member; any unparsable text
        /// gives None.
        /// </summary>
        public AllianceMembership MembershipStringToEnum(string membership)
        {
            AllianceMembership result;
            if (Enum.TryParse(membership, true, out result))
            {
                return result;
            }
            return AllianceMembership.None;
        }

        public void SearchAlliances(AllianceManager.DownloadAlliancesDelegate del, string searchText, int skip, int take)
        {
            // The search text is escaped because it is free text inside a query string. Skip and
            // take page through the results.
            StartCoroutine(DownloadList(Configuration.Instance.ServerUrl + "/AllianceService/SearchAlliances?searchText=" + Uri.EscapeDataString(searchText) + "&skip=" + skip + "&take=" + take + "&accessToken=" + UserManager.Instance.userLogin.accessToken, "Alliance", new List<Alliance>(), list => del(list)));
        }

        public void DownloadAllianceMembers(AllianceManager.DownloadAllianceMembersDelegate del, int allianceId, int skip, int take)
        {
            StartCoroutine(DownloadList(Configuration.Instance.ServerUrl + "/AllianceService/ListUsers?allianceId=" + allianceId + "&skip=" + skip + "&take=" + take + "&accessToken=" + UserManager.Instance.userLogin.accessToken, "User", new List<User>(), list => del(list)));
        }

        /// <summary>
        /// Shared by searches and member lists. After a transport error, del still receives the
        /// list, which is then empty.
        /// </summary>
        private IEnumerator DownloadList<T>(string url, string elementName, List<T> list, Action<List<T>> del)
        {
            WWW w = new WWW(url);

            yield return w;

            Read(w, elementName, list, delegate
            {
                del(list);
            });
        }

        /// <summary>
        /// The XML root is expected to be the plural of elementName, e.g. "Alliance" becomes
        /// "Alliances", and each element is appended to list. A ReadXML failure is logged, and done
        /// still runs.
        /// </summary>
        private void Read<T>(WWW w, string elementName, List<T> list, Action done)
        {
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning(w.url + ": " + w.error);
                done();
                return;
            }
            ReadXML(w.url, (url, message, success, failAction) =>
            {
                if (!success)
                {
                    Debug.LogWarning(url + ": " + message);
                }
                done();
            }, w.text, elementName + "s", xml => list.AddRange(PSObject.DeserializeList<T>(xml, elementName)));
        }

        public void JoinAlliance(int allianceId, Action<Alliance, string> del)
        {
            WWWForm form = new WWWForm();
            form.AddField("allianceId", allianceId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            StartCoroutine(JoinAlliance(new WWW(Configuration.Instance.ServerUrl + "/AllianceService/JoinAlliance", form), del));
        }

        private IEnumerator JoinAlliance(WWW w, Action<Alliance, string> del)
        {
            yield return w;

            List<Alliance> alliances = new List<Alliance>();
            // Checked here so the delegate gets this error text instead of the generic localized
            // message below.
            string error = ErrorOf(w);
            if (error != null)
            {
                del(null, error);
                yield break;
            }
            Read(w, "Alliance", alliances, delegate
            {
                if (alliances.Count == 1)
                {
                    // An empty string, not null, marks success for the caller.
                    del(alliances[0], string.Empty);
                }
                else
                {
                    del(null, LocalizationManager.Instance.GetLocalizedText("Connection Failure."));
                }
            });
        }

        public void LeaveAlliance(SimpleManager.DownloadDelegate del)
        {
            // Wraps the caller's delegate so the leave notification fires only on success.
            SimpleManager.DownloadDelegate done = (url, message, success, failAction) =>
            {
                if (del != null)
                {
                    del(url, message, success, failAction);
                }
                if (success && leaveAllianceDelegate != null)
                {
                    leaveAllianceDelegate();
                }
            };
            StartCoroutine(PostAction("LeaveAlliance", new WWWForm(), done));
        }

        public void ResetCurrentAlliance()
        {
            playerAlliance = null;
            AllianceMenuPanel.alliance = null;
            User user = SingletonManager<UserManager>.Instance.user;
            // Only local state is reset, and a loaded user is assumed. Membership becomes Noob,
            // not None.
            user.AllianceId = 0;
            user.AllianceName = string.Empty;
            user.AllianceSpriteId = 0;
            user.AllianceMembership = AllianceMembership.Noob;
        }

        public void UpdateAlliance(int allianceId, string allianceName, string allianceDescription, string allianceCountryCode, int allianceSpriteId, int minTrophyRequired, bool requiresApproval)
        {
            WWWForm form = new WWWForm();
            form.AddField("allianceId", allianceId);
            form.AddField("allianceName", allianceName);
            form.AddField("allianceDescription", allianceDescription);
            form.AddField("allianceCountryCode", allianceCountryCode);
            form.AddField("allianceSpriteId", allianceSpriteId);
            form.AddField("minTrophyRequired", minTrophyRequired);
            // bool.ToString sends "True" or "False".
            form.AddField("requiresApproval", requiresApproval.ToString());
            // No delegate is given, so PostAction's log warning is the only trace of a failure.
            StartCoroutine(PostAction("UpdateAlliance", form, null));
        }

        public void ApproveMember(int userId)
        {
            SetMembership(userId, AllianceMembership.Member.ToString());
        }

        public void DonateCharacter(int characterId)
        {
            WWWForm form = new WWWForm();
            form.AddField("characterId", characterId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            // Posted through ShipManager rather than PostAction, so the token is added here by
            // hand.
            ShipManager.Instance.PostShipAction("/AllianceService/DonateCharacter", form, null);
        }

        private IEnumerator PostAction(string action, WWWForm form, SimpleManager.DownloadDelegate del)
        {
            // The token is added here, so callers of PostAction leave it out of their form.
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            WWW w = new WWW(Configuration.Instance.ServerUrl + "/AllianceService/" + action, form);

            yield return w;

            string message = ErrorOf(w);
            // ErrorOf yields null when the request succeeded. The message is then replaced with
            // "Success" before the optional delegate is called.
            bool success = message == null;
            if (!success)
            {
                Debug.LogWarning(w.url + ": " + message);
            }
            else
            {
                message = "Success";
            }
            if (del != null)
            {
                del(w.url, message, success);
            }
        }
    }
}
