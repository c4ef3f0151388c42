/*
 * Holds the signed-in player's state: the User, the UserLogin carrying the access token, the
 * friend list and search results. It also wraps the user, friend and account server calls.
 * DownloadUserLogin logs in with a per-device key kept in PlayerPrefs, and ParseUserLogin fills
 * user and userLogin. Most later calls read userLogin.accessToken, so one of the login paths must
 * have succeeded first. Friend, search and e-mail account calls go through ReadAnswer, which
 * applies the parsed XML only when ReadXML reports success and then calls the caller's delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class UserManager : SingletonManager<UserManager>
    {
        public User user;
        public UserLogin userLogin;
        public BlockedUsers blockedUsers = new BlockedUsers();
        public List<Friend> userFriends = new List<Friend>();
        public List<User> userSearchResults = new List<User>();

        public void DownloadUserLogin(SimpleManager.DownloadDelegate del)
        {
            // An empty string means no key is stored yet. A new GUID is then created and saved,
            // and the same key is sent on every later launch until NewAccount deletes it.
            string deviceKey = PlayerPrefs.GetString("DeviceKey", string.Empty);
            if (deviceKey == string.Empty)
            {
                deviceKey = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("DeviceKey", deviceKey);
            }
            StartCoroutine(DownloadUserLogin(Configuration.Instance.ServerUrl + "/UserService/DeviceLogin?deviceKey=" + deviceKey + "&languageKey=" + LocalizationManager.Instance.CurrentServerLanguage, del));
        }

        private IEnumerator DownloadUserLogin(string url, SimpleManager.DownloadDelegate del)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error);
                del(w.url, w.error, false);
            }
            else
            {
                ReadXML(url, del, w.text, "UserLogin", ParseUserLogin);
            }
        }

        private void ParseUserLogin(string xml)
        {
            // The answer must hold at least one User element; the first one becomes user, and
            // index 0 on an empty list throws.
            user = PSObject.DeserializeList<User>(xml, "User")[0];
            userLogin = PSObject.Deserialize<UserLogin>(xml);
            // Server time minus device UTC time; for example, a server clock 5 seconds ahead gives
            // +5 s, which, added to the device clock, approximates server time.
            user.serverTimeDiff = userLogin.ServerTime - DateTime.UtcNow;
        }

        public void UpdateUserLanguageKey(string languageKey)
        {
            StartCoroutine(UpdateUserLanguageKey(Configuration.Instance.ServerUrl + "/UserService/UpdateUserLanguage", languageKey));
        }

        /// <summary>
        /// This needs userLogin to be set. Failures here are only logged as warnings, and no caller
        /// is told.
        /// </summary>
        private IEnumerator UpdateUserLanguageKey(string url, string languageKey)
        {
            WWWForm form = new WWWForm();
            form.AddField("languageKey", languageKey);
            form.AddField("accessToken", userLogin.accessToken);
            WWW w = new WWW(url, form);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning("Language update failed: " + w.error);
            }
            else
            {
                // On success the parse callback sets user.LanguageKey again to the value
                // ChangeLanguage already set locally.
                ReadXML(url, (u, message, success, failAction) =>
                {
                    if (!success)
                        Debug.LogWarning("Language update failed: " + message);
                }, w.text, "User", xml => user.LanguageKey = languageKey);
            }
        }

        public bool IsCurrentUserFriendsWithUser(int userId)
        {
            // Only the Friend and Facebook friend types count; an entry of any other FriendType
            // for that user gives false.
            return userFriends.Exists(f => f.FriendUserId == userId && (f.FriendType == FriendType.FriendTypeFriend || f.FriendType == FriendType.FriendTypeFacebookFriend));
        }

        public void AddFriend(int userId)
        {
            // After the server accepts, the whole friend list is fetched again through GetFriends
            // rather than edited locally. RemoveFriend and AcceptFriend do the same.
            PostSocial("/FriendService/AddFriend", userId, xml => GetFriends(null));
        }

        public void RemoveFriend(int userId)
        {
            PostSocial("/FriendService/RemoveFriend", userId, xml => GetFriends(null));
        }

        public void AcceptFriend(int userId)
        {
            PostSocial("/FriendService/AcceptFriend", userId, xml => GetFriends(null));
        }

        public void ReportUser(int userId)
        {
            // A null apply means a successful report changes nothing on the client.
            PostSocial("/UserService/ReportUser", userId, null);
        }

        public void GetFriends(SimpleManager.DownloadDelegate del)
        {
            string url = Configuration.Instance.ServerUrl + "/FriendService/ListFriends?accessToken=" + userLogin.accessToken;
            StartCoroutine(ReadAnswer(url, new WWW(url), "Friends", xml =>
            {
                List<Friend> friends = PSObject.DeserializeList<Friend>(xml, "Friend");
                // f2 is compared with f1, so the order is descending by trophies; for example, 300
                // comes before 120.
                friends.Sort((f1, f2) => f2.FriendTrophy.CompareTo(f1.FriendTrophy));
                MessageManager messageManager = SingletonManager<MessageManager>.Instance;
                // Friends in the old list but missing from the new answer are sent to
                // removeFriendDelegate before the list is replaced. After the replacement this
                // comparison would no longer be possible.
                foreach (Friend gone in userFriends.FindAll(f => !friends.Exists(n => n.FriendUserId == f.FriendUserId)))
                {
                    if (messageManager.removeFriendDelegate != null)
                        messageManager.removeFriendDelegate(gone.FriendUserId);
                }
                // Clear plus AddRange keeps the same list object, so anyone holding userFriends
                // sees the update.
                userFriends.Clear();
                userFriends.AddRange(friends);
                // The friends tab adds or updates each friend's cell, and reopens the chat of the one it shows.
                foreach (Friend friend in friends)
                {
                    if (messageManager.newFriendDelegate != null)
                        messageManager.newFriendDelegate(friend);
                }
            }, del));
        }

        public void SearchUsers(string searchText, SimpleManager.DownloadDelegate del)
        {
            // Only the search text is URL-escaped; the access token is appended as it is.
            string url = Configuration.Instance.ServerUrl + "/UserService/SearchUsers?searchString=" + Uri.EscapeDataString(searchText) + "&accessToken=" + userLogin.accessToken;
            StartCoroutine(ReadAnswer(url, new WWW(url), "Users", xml =>
            {
                userSearchResults.Clear();
                userSearchResults.AddRange(PSObject.DeserializeList<User>(xml, "User"));
            }, del));
        }

        private void PostSocial(string action, int userId, Action<string> apply)
        {
            WWWForm form = new WWWForm();
            form.AddField("userId", userId);
            form.AddField("accessToken", userLogin.accessToken);
            string url = Configuration.Instance.ServerUrl + action;
            // The expected root element is the last path segment; for example,
            // "/FriendService/AddFriend" gives "AddFriend". del is null, so no caller callback
            // runs.
            StartCoroutine(ReadAnswer(url, new WWW(url, form), action.Substring(action.LastIndexOf('/') + 1), apply, null));
        }

        // Reads the answer off the main thread, then applies it and answers del on the main thread.
        private IEnumerator ReadAnswer(string url, WWW w, string rootElementName, Action<string> apply, SimpleManager.DownloadDelegate del)
        {
            yield return w;

            // On a network error apply never runs, and del, if given, gets success false.
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning(url + ": " + w.error);
                if (del != null)
                    del(w.url, w.error, false);
                yield break;
            }
            // The parse callback (the last ReadXML argument) stores the XML in answer. The
            // delegate passes it to apply only when success is true, so a failed answer never
            // reaches apply.
            string answer = null;
            ReadXML(url, (u, message, success, failAction) =>
            {
                if (!success)
                    Debug.LogWarning(url + ": " + message);
                else if (apply != null)
                    apply(answer);
                if (del != null)
                    del(u, message, success, failAction);
            }, w.text, rootElementName, xml => answer = xml);
        }

        public void NewAccount()
        {
            // Only the stored device key is removed; user and userLogin stay as they are until the
            // next DownloadUserLogin, which creates and saves a fresh GUID.
            PlayerPrefs.DeleteKey("DeviceKey");
        }

        public void LoginExistingAccount(string email, string password, SimpleManager.DownloadDelegate del)
        {
            WWWForm form = new WWWForm();
            form.AddField("email", email);
            form.AddField("password", password);
            // The current device key is sent (empty if none is stored). On success ParseUserLogin
            // replaces both user and userLogin.
            form.AddField("deviceKey", PlayerPrefs.GetString("DeviceKey", string.Empty));
            string url = Configuration.Instance.ServerUrl + "/UserService/UserEmailPasswordAuthorize";
            StartCoroutine(ReadAnswer(url, new WWW(url, form), "UserLogin", ParseUserLogin, del));
        }

        public void RegisterAccount(string email, string password, SimpleManager.DownloadDelegate del)
        {
            WWWForm form = new WWWForm();
            form.AddField("email", email);
            form.AddField("password", password);
            form.AddField("accessToken", userLogin.accessToken);
            string url = Configuration.Instance.ServerUrl + "/UserService/RegisterUser";
            // Only the Email field is copied from the answer into the existing user. The request
            // needs userLogin for its access token.
            StartCoroutine(ReadAnswer(url, new WWW(url, form), "User", xml => user.Email = PSObject.Deserialize<User>(xml).Email, del));
        }

        public void ChangeLanguage(string languageKey)
        {
            // The key is set locally before the server call, so the client uses the new language
            // even if the update fails.
            user.LanguageKey = languageKey;
            UpdateUserLanguageKey(languageKey);
        }
    }
}
