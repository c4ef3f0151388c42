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

            if (w.error != string.Empty)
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
            user = PSObject.DeserializeList<User>(xml, "User")[0];
            userLogin = PSObject.Deserialize<UserLogin>(xml);
            user.serverTimeDiff = userLogin.ServerTime - DateTime.UtcNow;
        }

        public void UpdateUserLanguageKey(string languageKey)
        {
            StartCoroutine(UpdateUserLanguageKey(Configuration.Instance.ServerUrl + "/UserService/UpdateUserLanguage", languageKey));
        }

        private IEnumerator UpdateUserLanguageKey(string url, string languageKey)
        {
            WWWForm form = new WWWForm();
            form.AddField("languageKey", languageKey);
            form.AddField("accessToken", userLogin.accessToken);
            WWW w = new WWW(url, form);

            yield return w;

            if (w.error != string.Empty)
            {
                Debug.LogWarning("Language update failed: " + w.error);
            }
            else
            {
                ReadXML(url, (u, message, success, failAction) =>
                {
                    if (!success)
                        Debug.LogWarning("Language update failed: " + message);
                }, w.text, "User", xml => user.LanguageKey = languageKey);
            }
        }

        public bool IsCurrentUserFriendsWithUser(int userId)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void AddFriend(int userId)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void RemoveFriend(int userId)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void AcceptFriend(int userId)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void ReportUser(int userId)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void GetFriends(SimpleManager.DownloadDelegate del)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void SearchUsers(string searchText, SimpleManager.DownloadDelegate del)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void NewAccount()
        {
            PlayerPrefs.DeleteKey("DeviceKey");
        }

        public void LoginExistingAccount(string email, string password, SimpleManager.DownloadDelegate del)
        {
            WWWForm form = new WWWForm();
            form.AddField("email", email);
            form.AddField("password", password);
            form.AddField("deviceKey", PlayerPrefs.GetString("DeviceKey", string.Empty));
            StartCoroutine(PostAccount(Configuration.Instance.ServerUrl + "/UserService/UserEmailPasswordAuthorize", form, "UserLogin", ParseUserLogin, del));
        }

        public void RegisterAccount(string email, string password, SimpleManager.DownloadDelegate del)
        {
            WWWForm form = new WWWForm();
            form.AddField("email", email);
            form.AddField("password", password);
            form.AddField("accessToken", userLogin.accessToken);
            StartCoroutine(PostAccount(Configuration.Instance.ServerUrl + "/UserService/RegisterUser", form, "User", xml => user.Email = PSObject.Deserialize<User>(xml).Email, del));
        }

        public void ChangeLanguage(string languageKey)
        {
            user.LanguageKey = languageKey;
            UpdateUserLanguageKey(languageKey);
        }

        private IEnumerator PostAccount(string url, WWWForm form, string rootElementName, Action<string> parseAction, SimpleManager.DownloadDelegate del)
        {
            WWW w = new WWW(url, form);

            yield return w;

            if (w.error != string.Empty)
            {
                Debug.Log("Error .. " + w.error);
                del(w.url, w.error, false);
            }
            else
            {
                ReadXML(url, del, w.text, rootElementName, parseAction);
            }
        }
    }
}
