/*
 * Wraps the Facebook SDK calls for login and friend invites. A successful login sets isLoggedIn
 * and reloads the friends list on the chat tab, if that tab is loaded. Invite failures are only
 * logged.
 */
using Facebook.Unity;
using UnityEngine;

namespace PixelStarships
{
    public class FacebookManager : SingletonManager<FacebookManager>
    {
        public bool isLoggedIn;

        protected FacebookManager()
        {
        }

        public void Login()
        {
            // Until the SDK is initialized, Login hands itself to FB.Init as the completion
            // callback. It therefore runs again once init finishes and then goes on to the
            // permission request.
            if (!FB.IsInitialized)
            {
                FB.Init(Login);
                return;
            }
            FB.LogInWithReadPermissions(new[] { "public_profile", "user_friends" }, result =>
            {
                // An error or a cancelled dialog leaves isLoggedIn unchanged.
                if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
                {
                    Debug.LogWarning("Facebook login failed: " + result.Error);
                    return;
                }
                isLoggedIn = true;
                // FindObjectOfType returns null when no such tab is loaded, so the reload happens
                // only when one exists.
                FriendsChatTab friendsTab = FindObjectOfType<FriendsChatTab>();
                if (friendsTab != null)
                {
                    friendsTab.reloadFriendList();
                }
            });
        }

        public void InviteFriends()
        {
            FB.AppRequest(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Come and play Pixel Starships with me!"), result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.LogWarning("Facebook invite failed: " + result.Error);
                }
            });
        }
    }
}
