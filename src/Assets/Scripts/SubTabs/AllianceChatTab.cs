/*
 * Shows the alliance chat. It lists recent alliance messages as cells in chatListPrefab and
 * appends new ones as MessageManager announces them. When the local user is not yet an accepted
 * member, it swaps the input controls for a notice. UpdateUI reads the user's AllianceMembership
 * and either reloads the list or shows a notice; it runs on Start, on every enable, and when
 * AllianceManager reports leaving an alliance. Each new cell can also update earlier application
 * cells when a membership-change message arrives, and it scrolls the list to the bottom one frame
 * later.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    /// <summary>
    /// Inherits the list, cell prefab, text field and send button references from ChatTab.
    /// </summary>
    public class AllianceChatTab : ChatTab
    {
        [Header("<|| Allaince ||>")]
        public Text allianceChatNoticeText;

        private void Start()
        {
            // Subscribes before the first UpdateUI, so live alliance messages go through
            // newMessage; OnDestroy removes both subscriptions.
            SingletonManager<MessageManager>.Instance.newMessageDelegate += new MessageManager.NewMessageDelegate(newMessage);
            SingletonManager<AllianceManager>.Instance.leaveAllianceDelegate += new AllianceManager.LeaveAllianceDelegate(UpdateUI);

            UpdateUI();
        }

        private void OnDestroy()
        {
            if (SingletonManager<MessageManager>.Instance != null)
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method; the null checks cover managers already gone during teardown.
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= new MessageManager.NewMessageDelegate(newMessage);
            }

            if (SingletonManager<AllianceManager>.Instance != null)
            {
                SingletonManager<AllianceManager>.Instance.leaveAllianceDelegate -= new AllianceManager.LeaveAllianceDelegate(UpdateUI);
            }
        }

        private void OnEnable()
        {
            // Clears any old notice first; UpdateUI then shows it again for non-members, or
            // reloads the list for members so messages missed while disabled appear.
            showAllianceNotice(false);
            UpdateUI();
        }

        private void UpdateUI()
        {
            // Any membership other than Noob and Applicant counts as joined. E.g. Member reloads
            // the chat, Applicant shows "Pending Approval...", and Noob shows the build-and-join
            // hint.
            if (SingletonManager<UserManager>.Instance.user.AllianceMembership != AllianceMembership.Noob && SingletonManager<UserManager>.Instance.user.AllianceMembership != AllianceMembership.Applicant)
            {
                reloadChat();
                showAllianceNotice(false);
            }
            else if (SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Applicant)
            {
                showAllianceNotice(true, "Pending Approval...");
            }
            else
            {
                showAllianceNotice(true, "Once you've built an alliance room and joined an alliance you can chat here.");
            }
        }

        //============================
        // for DelegateChatTab
        //============================
        public void showAllianceNotice(bool shouldShow, string noticeString = null)
        {
            if (shouldShow)
            {
                // Showing the notice also empties the list, so old cells are not left behind it.
                Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);
            }

            allianceChatNoticeText.gameObject.SetActive(shouldShow);
            // The text field and send button are always set opposite to the notice, so non-members
            // get no input controls.
            chatTextFieldPrefab.SetActive(!shouldShow);
            chatSendButtonPrefab.SetActive(!shouldShow);

            // A null or empty notice leaves the previous text in place; callers that hide the
            // notice pass none.
            if (!string.IsNullOrEmpty(noticeString))
            {
                allianceChatNoticeText.text = noticeString;
            }
        }

        //============================
        // for DelegateChatTab
        //============================
        public void reloadChat()
        {
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);

            // reload alliance messages
            int count = 1;
            // Skip(Count - 80) keeps the last 80 messages, and a negative skip keeps them all.
            // E.g. 100 messages skips 20 and shows the newest 80, while 30 messages all show. The
            // counter caps calls at 80 and counts each call even when createCell drops the
            // message.
            foreach (Message m in SingletonManager<MessageManager>.Instance.allianceMessageList.Skip(SingletonManager<MessageManager>.Instance.allianceMessageList.Count - 80).ToArray())
            {
                if (count <= 80)
                {
                    createCell(m);
                    count++;
                }
                else
                {
                    break;
                }
            }
        }

        //============================
        // createCell receiver
        //============================
        private void newMessage(Message message)
        {
            // MessageManager raises this for every message type, so only alliance messages become
            // cells.
            if (message.MessageType == MessageType.Alliance)
            {
                createCell(message);
            }
        }

        //============================
        // createCell reusable method
        //============================
        public void createCell(Message thisMessage)
        {
            // Blocked senders, the local user's own application messages, and every message while
            // the user is Noob or Applicant are dropped before any cell exists.
            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(thisMessage.UserId))
            {
                return;
            }

            if (thisMessage.UserId == SingletonManager<UserManager>.Instance.user.Id && thisMessage.ActivityType == ActivityType.Application) return;

            if (SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Noob || SingletonManager<UserManager>.Instance.user.AllianceMembership == AllianceMembership.Applicant) return;

            // A cell being added means the user can chat, so the notice is hidden and the input
            // controls are shown.
            showAllianceNotice(false);

            GameObject thisCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            // Resets local scale and position so the cell starts from a neutral transform under
            // the list.
            thisCell.transform.localScale = Vector3.one;
            thisCell.transform.localPosition = Vector3.zero;

            AllianceChatCell newChatCell = thisCell.GetComponent<AllianceChatCell>();
            newChatCell.messageModel = thisMessage;
            newChatCell.shouldShowAllianceDetails = false;
            newChatCell.UpdateUI();

            // Check if Alliance Membership Applications are approved or declined
            CheckForAllianceMembershipChange(thisMessage);

            // StartCoroutine needs an active object, so a hidden tab skips the scroll; the reload
            // in OnEnable scrolls again once the tab is active.
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetToBottom());
            }
        }

        /// <summary>
        /// Runs after the new cell is added, so the loop also visits that cell. Approval to Member
        /// updates that user's earlier Application and Joined cells; a change to Noob marks their
        /// Application cells rejected. Only cells whose accept button is still showing are changed.
        /// </summary>
        private void CheckForAllianceMembershipChange(Message thisMessage)
        {
            // Check if Alliance Membership Applications are approved or declined
            if (thisMessage.ActivityType == ActivityType.MembershipChanged)
            {
                if (SingletonManager<AllianceManager>.Instance.MembershipStringToEnum(thisMessage.ActivityArgument) == AllianceMembership.Member)
                {
                    // accepted
                    foreach (Transform t in chatListPrefab.transform)
                    {
                        // Every child of the list is expected to carry an AllianceChatCell.
                        AllianceChatCell meCell = t.gameObject.GetComponent<AllianceChatCell>();

                        if (meCell.messageModel.ActivityType == ActivityType.Application && meCell.messageModel.UserId == thisMessage.UserId)
                        {
                            if (meCell.acceptButton.activeSelf)
                            {
                                meCell.AllianceJoinApproved();
                            }

                            // When the approved user is the local user, the input controls are
                            // turned back on.
                            if (thisMessage.UserId == SingletonManager<UserManager>.Instance.user.Id)
                            {
                                chatTextFieldPrefab.SetActive(true);
                                chatSendButtonPrefab.SetActive(true);
                            }
                        }
                        else if (meCell.messageModel.ActivityType == ActivityType.Joined && meCell.messageModel.UserId == thisMessage.UserId)
                        {
                            if (meCell.acceptButton.activeSelf)
                            {
                                meCell.AllianceJoinApproved();
                            }

                            if (thisMessage.UserId == SingletonManager<UserManager>.Instance.user.Id)
                            {
                                chatTextFieldPrefab.SetActive(true);
                                chatSendButtonPrefab.SetActive(true);
                            }
                        }
                    }
                }
                else if (SingletonManager<AllianceManager>.Instance.MembershipStringToEnum(thisMessage.ActivityArgument) == AllianceMembership.Noob)
                {
                    // rejected
                    foreach (Transform t in chatListPrefab.transform)
                    {
                        AllianceChatCell meCell = t.gameObject.GetComponent<AllianceChatCell>();
                        if (meCell.messageModel.ActivityType == ActivityType.Application && meCell.messageModel.UserId == thisMessage.UserId && meCell.acceptButton.activeSelf)
                        {
                            meCell.AllianceJoinRejected();
                        }
                    }
                }
            }
        }

        private System.Collections.IEnumerator ResetToBottom()
        {
            // Waits one frame so the layout includes the new cell, then snaps to the bottom
            // (normalized position 0).
            yield return null;
            GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
        }

        public void SendChatMessage()
        {
            InputField chatInput = chatTextFieldPrefab.GetComponent<InputField>();
            // Sends only non-empty text and only when the user's AllianceId is not 0; the field is
            // cleared after the send call.
            if (chatInput.text != null && chatInput.text != string.Empty && SingletonManager<UserManager>.Instance.user.AllianceId != 0)
            {
                SingletonManager<MessageManager>.Instance.sendAllianceMessage(chatInput.text, SingletonManager<UserManager>.Instance.user.AllianceId);
                chatInput.text = string.Empty;
            }
        }
    }
}
