/*
 * Shows the newest public chat messages as a scrolling list of cells, and keeps the list current
 * through MessageManager's newMessageDelegate. reloadChat rebuilds the list from the stored public
 * messages. newMessage appends cells and drops the oldest cell once 60 are shown. Each cell
 * forwards drag and scroll events to this object's ScrollRect, and it opens or hides the shared
 * control panel when clicked. The scrolling flag, which the drag handlers set, keeps a click that
 * ends a drag from opening that panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class PublicChatTab : ChatTab
    {
        [HeaderAttribute("<|| Special Menu Panels ||>")]
        public GameObject publicChatCellControlPanel;

        /// <summary>
        /// True from the start of a drag on a cell until the drag ends, or until the next click
        /// clears it; the click handler checks it.
        /// </summary>
        public bool scrolling;

        // Use this for initialization
        void Start()
        {
            // Subscribes before the first reload so that messages arriving later are added as
            // cells; OnDestroy removes the handler again.
            SingletonManager<MessageManager>.Instance.newMessageDelegate += newMessage;
            reloadChat();
        }

        void OnDestroy()
        {
            // The manager may already be gone when this object is destroyed, so unsubscribing is
            // skipped in that case.
            if (SingletonManager<MessageManager>.Instance != null)
            {
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= newMessage;
            }
        }

        public void reloadChat()
        {
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);

            // Sorted by MessageId ascending, so the last entries are the newest.
            var messages = SingletonManager<MessageManager>.Instance.publicMessageList.OrderBy(o => o.MessageId).ToList();
            int index = 1;
            // Skip(Count - 50) keeps the newest 50; with fewer than 50 messages the count is zero
            // or negative and all of them are kept. Blocked users' messages are dropped in
            // createCell, so fewer cells may appear.
            foreach (Message message in messages.Skip(messages.Count - 50).ToArray())
            {
                if (index <= 50) //To reduce lag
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
            if (message.MessageType == MessageType.Public)
            {
                // Caps the live list at 60 cells: at 60 or more, the oldest (first) child is
                // removed before the new one is added. Detaching it first makes childCount drop at
                // once, because Destroy only takes effect at the end of the frame.
                if (chatListPrefab.transform.childCount >= 60)
                {
                    Transform childTransform = chatListPrefab.transform.GetChild(0);
                    childTransform.SetParent(null);
                    Destroy(childTransform.gameObject);
                }
                createCell(message);
            }
        }

        public void createCell(Message thisMessage)
        {
            // Messages from blocked users never get a cell.
            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(thisMessage.UserId)) return;

            var newCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            // The scale and position are reset after parenting so the layout group places the cell
            // at normal size.
            newCell.transform.localScale = Vector3.one;
            newCell.transform.localPosition = Vector3.zero;

            PublicChatCell messageCellModel = newCell.GetComponent<PublicChatCell>();
            messageCellModel.messageModel = thisMessage;

            if (thisMessage.AllianceId != 0)
            {
                messageCellModel.shouldShowAllianceDetails = true;
            }
            messageCellModel.UpdateUI();

            // A click on your own message only hides the control panel. A click on anyone else's
            // message opens the panel beside the cell. A click that arrives while scrolling is
            // true does neither; it only clears the flag.
            Singleton<SharedManager>.Instance.SetEventTrigger(newCell, EventTriggerType.PointerClick, (data) =>
            {
                if (scrolling != true)
                {
                    if (SingletonManager<UserManager>.Instance.user.Id == thisMessage.UserId)
                    {
                        publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().HideControlPanel();
                    }
                    else
                    {
                        publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().CellClickedWithMessage(thisMessage, newCell.transform.position, newCell.GetComponent<RectTransform>().rect);
                    }
                }
                else
                {
                    scrolling = false;
                }
            });

            // The cell's EventTrigger would otherwise take the drag and scroll events, so each
            // handler passes the event on to the ScrollRect with SendMessage and hides the control
            // panel.
            Singleton<SharedManager>.Instance.SetEventTrigger(newCell, EventTriggerType.BeginDrag, (data) =>
            {
                scrolling = true;
                GetComponent<ScrollRect>().SendMessage("OnBeginDrag", data);
                publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().HideControlPanel();
            });

            Singleton<SharedManager>.Instance.SetEventTrigger(newCell, EventTriggerType.Drag, (data) =>
            {
                GetComponent<ScrollRect>().SendMessage("OnDrag", data);
                publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().HideControlPanel();
            });

            Singleton<SharedManager>.Instance.SetEventTrigger(newCell, EventTriggerType.EndDrag, (data) =>
            {
                GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
                publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().HideControlPanel();
                scrolling = false;
            });

            Singleton<SharedManager>.Instance.SetEventTrigger(newCell, EventTriggerType.Scroll, (data) =>
            {
                GetComponent<ScrollRect>().SendMessage("OnScroll", data);
                publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>().HideControlPanel();
            });

            // Coroutines cannot run on an inactive object, so a hidden tab does not scroll when a
            // message is added.
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetToBottom());
            }
        }

        /// <summary>
        /// Waits one frame so the layout includes the new cell, then sets the normalized position
        /// to 0, which is the bottom of the list.
        /// </summary>
        private IEnumerator ResetToBottom()
        {
            yield return null;

            GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
        }

        /// <summary>
        /// Sends only text that is not empty, then clears the field; text that is only spaces is
        /// still sent.
        /// </summary>
        public void SendChatMessage()
        {
            InputField chatInput = chatTextFieldPrefab.GetComponent<InputField>();
            if (chatInput.text != null && chatInput.text != string.Empty)
            {
                SingletonManager<MessageManager>.Instance.sendMessageToPublicChannel(chatInput.text);
                chatInput.text = string.Empty;
            }
        }
    }
}
