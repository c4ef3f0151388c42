/*
 * Shows marketplace messages as cells and follows new market messages through MessageManager's
 * newMessageDelegate. Sale messages become cells. A sold message does not get a new cell; it
 * updates the existing cell that has the same SaleId. reloadChat keeps the order of
 * marketMessageList as stored and stops after 80 cells are created.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class MarketChatTab : ChatTab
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
            
            int index = 1;
            // There is no sorting here, so the first 80 entries in list order are shown; the index
            // only counts created cells, so blocked users' messages still count against the 80.
            foreach (Message message in SingletonManager<MessageManager>.Instance.marketMessageList.ToArray())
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
            if (message.MessageType == MessageType.Market)
            {
                createCell(message);
            }
        }

        public void createCell(Message thisMessage)
        {
            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(thisMessage.UserId)) return;

            // A MarketSold message updates the first cell that has the same SaleId. If no such
            // cell exists, for example because the sale fell outside the 80 shown, the message is
            // dropped.
            if (thisMessage.ActivityType == ActivityType.MarketSold)
            {
                foreach (Transform messageCell in chatListPrefab.transform)
                {
                    // Every child of the list is assumed to carry a MarketChatCell.
                    MarketChatCell cellModel = messageCell.gameObject.GetComponent<MarketChatCell>();
                    if (cellModel.messageModel.SaleId == thisMessage.SaleId)
                    {
                        cellModel.showSoldMessageWithMessage(thisMessage);
                        break;
                    }
                }
                //If still don't find any cell, ignore for now.
                return;
            }

            GameObject newCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            newCell.transform.localScale = Vector3.one;
            newCell.transform.localPosition = Vector3.zero;

            MarketChatCell messageCellModel = newCell.GetComponent<MarketChatCell>();
            messageCellModel.messageModel = thisMessage;

            // Alliance details are turned on only for messages with a nonzero AllianceId.
            if (thisMessage.AllianceId != 0)
            {
                messageCellModel.shouldShowAllianceDetails = true;
            }
            messageCellModel.UpdateUI();

            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetToBottom());
            }
        }

        /// <summary>
        /// Waits one frame for the layout, then sets the normalized position to 1, which is the top
        /// of the list.
        /// </summary>
        private IEnumerator ResetToBottom()
        {
            yield return null;

            GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        }
    }
}
