/*
 * Lists the user's system (inbox) messages as cells and adds a new cell for each system message
 * passed to MessageManager's newMessageDelegate. reloadChat orders the stored inbox messages by
 * MessageId and shows at most the last 80. Unlike the public tab, no cell limit is applied on new
 * messages, and blocked users are not filtered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class InboxChatTab : ChatTab
    {
        // Use this for initialization
        void Start()
        {
            SingletonManager<MessageManager>.Instance.newMessageDelegate += newMessage;
            reloadChat();
        }

        void OnDestroy()
        {
            if (SingletonManager<MessageManager>.Instance != null)
            {
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= newMessage;
            }
        }

        public void reloadChat()
        {
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);

            // Ascending MessageId order; Skip(Count - 80) keeps the last 80, or every message when
            // there are 80 or fewer.
            var messages = SingletonManager<MessageManager>.Instance.inboxMessageList.OrderBy(o => o.MessageId).ToList();
            int index = 1;
            foreach (Message message in messages.Skip(messages.Count - 80).ToArray())
            {
                if (index <= 80) //To reduce lag
                {
                    createCell(message);
                    index++;
                }
                else
                {
                    break;
                }
            }
        }

        void newMessage(Message message)
        {
            if (message.MessageType == MessageType.System)
            {
                createCell(message);
            }
        }

        public void createCell(Message thisMessage)
        {
            GameObject newCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            newCell.transform.localScale = Vector3.one;
            newCell.transform.localPosition = Vector3.zero;

            InboxChatCell messageCellModel = newCell.GetComponent<InboxChatCell>();
            messageCellModel.messageModel = thisMessage;

            // For messages with an alliance, the flag is set to false before UpdateUI reads it.
            if (thisMessage.AllianceId != 0)
            {
                messageCellModel.shouldShowAllianceDetails = false;
            }
            messageCellModel.UpdateUI();

            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetToBottom());
            }
        }

        /// <summary>
        /// Waits a frame for the layout, then sets the normalized position to 1, which is the top
        /// edge of the ScrollRect.
        /// </summary>
        private IEnumerator ResetToBottom()
        {
            yield return null;

            GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }
    }
}
