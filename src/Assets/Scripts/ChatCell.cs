/*
 * Base for every chat row. It holds the Message and an alliance-display flag, and UpdateUI fills
 * in the sender name, message text, elapsed time, league badge, avatar and, when enabled, the
 * alliance name and icon. Subclasses override UpdateUI and call this version.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ChatCell : MonoBehaviour
    {
        /// <summary>
        /// Set by whoever creates the cell, before UpdateUI is called; when it is null, UpdateUI
        /// returns without changing anything.
        /// </summary>
        [HideInInspector]
        public Message messageModel;
        [HideInInspector]
        public bool shouldShowAllianceDetails;

        [Header("<|| General Cell UI ||>")]
        public GameObject badgeIcon;
        public GameObject badgeUserIcon;
        public Text usernameText;
        public GameObject allianceIcon;
        public Text allianceNameText;
        public Text messageText;
        public Text timeText;

        /// <summary>
        /// Uses Unity's object truth test, so when either alliance reference is unassigned nothing
        /// is toggled.
        /// </summary>
        public void ShowAllianceUI(bool shouldShow)
        {
            if (allianceIcon && allianceNameText)
            {
                allianceIcon.SetActive(shouldShow);
                allianceNameText.gameObject.SetActive(shouldShow);
            }
        }
        public virtual void UpdateUI()
        {
            if (messageModel == null)
            {
                return;
            }

            usernameText.text = messageModel.UserName;
            messageText.text = messageModel.MessageString;
            // Elapsed seconds since MessageDate, truncated to an int. For example, 90.7 seconds
            // becomes 90 before formatting.
            timeText.text = Singleton<SharedManager>.Instance.ConvertTimeToChatDateString((int)(Singleton<SharedManager>.Instance.CurrentTime() - messageModel.MessageDate).TotalSeconds);
            // The league is looked up from the sender's trophy count and supplies only the badge
            // background sprite.
            League playerLeague = SingletonManager<LeagueManager>.Instance.GetLeagueForTrophyCount(messageModel.Trophy);
            if (badgeIcon)
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(badgeIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteById(playerLeague.BackgroundSpriteId));
            }
            Singleton<SharedManager>.Instance.SetImageWithUnitySprite(badgeUserIcon.GetComponent<Image>(),SingletonManager<SpriteManager>.Instance.GetSpriteById(messageModel.UserSpriteId));

            ShowAllianceUI(shouldShowAllianceDetails);

            // The name and icon are filled in only when the flag is set and AllianceId is nonzero.
            // If the flag is set with a zero id, the objects are shown but keep their previous
            // contents.
            if (messageModel.AllianceId != 0 && shouldShowAllianceDetails)
            {
                allianceNameText.text = messageModel.AllianceName;
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(allianceIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteById(messageModel.AllianceSpriteId));
            }
        }
    }
}
