/*
 * Runs the chat list for the current realtime challenge battle. OnEnable records the battle id and
 * a channel name of the form "battle-<id>", unsubscribing from the old channel if the battle
 * changed, and hooks NewPusherMessage onto MessageManager. Incoming Battle messages become cells,
 * and the list is capped at 20 rows. SendChatMessage posts the input text to the recorded channel.
 * OnDestroy unsubscribes from the channel and unhooks the handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class BattleChatPanel : ChatTab
    {
        /// <summary>
        /// Both fields keep their defaults until OnEnable sees a battle whose challenge design is
        /// realtime.
        /// </summary>
        int currentConnectedBattleId;
        string currentPusherBattleChannel;

        void OnEnable()
        {
            Battle battle = SingletonManager<BattleManager>.Instance.currentBattle;
            if (battle != null)
            {
                if (battle.ChallengeDesign != null)
                {
                    if (battle.ChallengeDesign.IsRealtime)
                    {
                        // For example, moving from battle 5 to battle 7 unsubscribes "battle-5".
                        // Re-enabling the panel for the same battle keeps the channel.
                        if (!string.IsNullOrEmpty(currentPusherBattleChannel) && currentConnectedBattleId != battle.BattleId)
                        {
                            SingletonManager<PusherManager>.Instance.UnsubscribeFromChannel(currentPusherBattleChannel);
                        }
                        currentConnectedBattleId = battle.BattleId;
                        currentPusherBattleChannel = "battle-" + currentConnectedBattleId;
                        // Removing and then adding keeps exactly one subscription across repeated
                        // OnEnable calls, because removing a handler that isn't in a delegate does
                        // nothing.
                        SingletonManager<MessageManager>.Instance.newMessageDelegate -= NewPusherMessage;
                        SingletonManager<MessageManager>.Instance.newMessageDelegate += NewPusherMessage;
                    }
                }
            }
        }

        void OnDestroy()
        {
            // OnDisable does not unhook, so the handler keeps receiving messages while the panel
            // is inactive. createCell still builds cells then, and only skips the scroll reset.
            if (!string.IsNullOrEmpty(currentPusherBattleChannel))
            {
                SingletonManager<PusherManager>.Instance.UnsubscribeFromChannel(currentPusherBattleChannel);
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= NewPusherMessage;
            }
        }

        public void NewPusherMessage(Message message)
        {
            if (message.MessageType == MessageType.Battle)
            {
                // The oldest row (child 0) is removed before a new one is added. Destroy is
                // deferred to the end of the frame, so SetParent(null) detaches the row first and
                // childCount drops immediately.
                if (chatListPrefab.transform.childCount >= 20)
                {
                    var child = chatListPrefab.transform.GetChild(0);
                    child.SetParent(null);
                    Destroy(child.gameObject);
                }
                createCell(message);
            }
        }

        public void createCell(Message thisMessage)
        {
            GameObject newCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            newCell.transform.localScale = Vector3.one;
            newCell.transform.localPosition = Vector3.zero;
            BattleChatCell aCell = newCell.GetComponent<BattleChatCell>();
            aCell.messageModel = thisMessage;
            // Alliance details are shown only when the sender has a nonzero AllianceId.
            if (thisMessage.AllianceId != 0)
            {
                aCell.shouldShowAllianceDetails = true;
            }
            aCell.UpdateUI();
            //reset scroll view to bottom of scroll bar
            if(isActiveAndEnabled)
                StartCoroutine(ResetToBottom());
        }

        /// <summary>
        /// Waits one frame so the layout includes the new cell, then sets position 0, the bottom.
        /// It is started only while the panel is active, because a coroutine cannot run on an
        /// inactive object.
        /// </summary>
        IEnumerator ResetToBottom()
        {
            yield return null;
            GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
        }

        public void SendChatMessage()
        {
            InputField chatInput = chatTextFieldPrefab.GetComponent<InputField>();
            // Empty input sends nothing. After a send, the field is cleared.
            if (chatInput.text != null && chatInput.text != string.Empty)
            {
                SingletonManager<MessageManager>.Instance.sendMessageToChannel(currentPusherBattleChannel, chatInput.text);
                chatInput.text = string.Empty;
            }
        }
    }
}
