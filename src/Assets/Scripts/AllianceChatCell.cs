/*
 * Renders an alliance chat message and, depending on its activity type, shows action buttons and
 * tints the message text. Applications get accept and reject buttons when the viewing user's
 * membership is at least Member, and pressing them sends the applicant's new membership to
 * AllianceManager. Replay messages get a replay button that reads a battle id from the message and
 * loads the battle scene. AllianceJoinApproved and AllianceJoinRejected rewrite the text and hide
 * both buttons; nothing in this class calls them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class AllianceChatCell : ChatCell
    {
        [Header("<|| Alliance Cell UI ||>")]
        public GameObject acceptButton;
        public GameObject rejectButton;
        public GameObject replayButton;

        /// <summary>
        /// CheckMessageActivity runs before base.UpdateUI; the base sets messageText.text but not
        /// its color, so the tint chosen here survives.
        /// </summary>
        public override void UpdateUI()
        {
            CheckMessageActivity();
            base.UpdateUI();
        }

        /// <summary>
        /// Only turns buttons on; they are hidden again by AllianceJoinApproved or
        /// AllianceJoinRejected.
        /// </summary>
        void CheckMessageActivity()
        {
            // Compares underlying enum values, so any membership whose value is at least Member's
            // gets the buttons.
            if (messageModel.ActivityType == ActivityType.Application && SingletonManager<UserManager>.Instance.user.AllianceMembership >= AllianceMembership.Member)
            {
                acceptButton.SetActive(true);
                rejectButton.SetActive(true);
            }

            // The first matching branch wins. An Application from a viewer below Member skips the
            // third branch but still reaches the last one, so every Application ends up green;
            // None keeps the prefab's color.
            if (messageModel.ActivityType == ActivityType.Replay)
            {
                replayButton.SetActive(true);
                messageText.color = Color.yellow;
            }
            else if (messageModel.ActivityType == ActivityType.MembershipChanged)
            {
                messageText.color = Color.red;
            }
            else if (messageModel.ActivityType == ActivityType.Application && SingletonManager<UserManager>.Instance.user.AllianceMembership >= AllianceMembership.Member)
            {
                messageText.color = Color.green;
            }
            else if (messageModel.ActivityType == ActivityType.AllianceSettingsUpdated)
            {
                messageText.color = Color.yellow;
            }
            else if (messageModel.ActivityType != ActivityType.None)
            {
                messageText.color = Color.green;
            }
        }

        public void AcceptButtonPressed()
        {
            // The membership is sent as the enum name string, with a null callback, so no result
            // is handled here.
            SingletonManager<AllianceManager>.Instance.SetMembership(messageModel.UserId, AllianceMembership.Member.ToString(), null);
        }

        public void RejectButtonPressed()
        {
            // Rejecting sets the applicant's membership to None.
            SingletonManager<AllianceManager>.Instance.SetMembership(messageModel.UserId, AllianceMembership.None.ToString(), null);
        }

        public void ReplayButtonPressed()
        {
            int battleId;
            // ActivityArgument must hold the battle id as integer text; if it does not parse, the
            // press does nothing.
            if (int.TryParse(messageModel.ActivityArgument, out battleId))
            { 
                BattleManager.replayId = battleId;
                // Clears revengeBattle, so only the replay id is set when BattleScene loads.
                BattleManager.revengeBattle = null;
                TempSingleton<MainSceneUIManager>.Instance.GoToScene("BattleScene");
            }
        }

        public void AllianceJoinApproved()
        {
            // Approval rewrites the text only for Application messages, while rejection rewrites
            // it unconditionally.
            if (messageModel.ActivityType == ActivityType.Application)
            {
                messageText.text = messageModel.UserName + " has been approved";
            }
            acceptButton.SetActive(false);
            rejectButton.SetActive(false);
        }

        public void AllianceJoinRejected()
        {
            messageText.text = messageModel.UserName + " has been rejected";
            acceptButton.SetActive(false);
            rejectButton.SetActive(false);
        }
    }
}
