/*
 * Runs the friends side of chat. The contact list holds FriendCells led by three fixed action
 * cells. The chat pane shows group chat, one friend's private conversation, user search results,
 * or an info panel for pending and declined requests. currentSelectedFriendUserId holds the pane's
 * mode (0 for group chat, -1 for friend search, a friend's id for a conversation), and newMessage
 * uses it to decide which messages become cells. MessageManager events feed newMessage, newFriend
 * and friendRemoved, which update the shared UserManager friend list and the matching cells; cells
 * forward drags to their scroll rects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class FriendsChatTab : ChatTab
    {
        [Header("<|| Friend Tab UI ||>")]
        public GameObject chatFriendsGroup;
        public GameObject chatFriendChatGroup;

        public Text chatFriendChatNameText;
        public GameObject chatFriendListPrefab;
        public GameObject chatFriendCellPrefab;
        public GameObject chatFriendSearchCellPrefab;
        public GameObject chatFriendInfoPanel;
        public Text chatFriendInfoPanelText;
        public GameObject chatFriendInfoPanelAcceptButton;
        public GameObject chatFriendInfoPanelRejectButton;
        public GameObject chatFriendDeleteButton;
        public Text chatFriendDeleteButtonText;

        //============================
        // memory
        //============================
        public int? currentSelectedFriendUserId;
        /// <summary>
        /// Set when a drag starts on a contact cell; the next click is swallowed and clears it.
        /// </summary>
        public bool scrolling = false;

        private void Start()
        {
            SingletonManager<MessageManager>.Instance.newMessageDelegate += new MessageManager.NewMessageDelegate(newMessage);
            SingletonManager<MessageManager>.Instance.newFriendDelegate += new MessageManager.NewFriendDelegate(newFriend);
            SingletonManager<MessageManager>.Instance.removeFriendDelegate += new MessageManager.RemoveFriendDelegate(friendRemoved);
            // Builds the contact list, then opens group chat so a mode is selected from the start.
            this.reloadFriendList();
            this.reloadChat(0, true);
        }

        private void OnDestroy()
        {
            if (SingletonManager<MessageManager>.Instance != null)
            {
                // Unsubscribes only while the manager still exists at teardown.
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= new MessageManager.NewMessageDelegate(newMessage);
                SingletonManager<MessageManager>.Instance.newFriendDelegate -= new MessageManager.NewFriendDelegate(newFriend);
                SingletonManager<MessageManager>.Instance.removeFriendDelegate -= new MessageManager.RemoveFriendDelegate(friendRemoved);
            }
        }

        private static int SortByDate(Message m1, Message m2)
        {
            // Newest first, with ties broken by the higher MessageId first. E.g. two messages with
            // the same date and ids 7 and 9 sort as 9, then 7.
            return m2.MessageDate != m1.MessageDate ? m2.MessageDate.CompareTo(m1.MessageDate) : m2.MessageId.CompareTo(m1.MessageId);
        }

        private static int SortByTrophyDescending(Friend f1, Friend f2)
        {
            // Highest trophy count first; sets the order of the full contact list.
            return f2.FriendTrophy.CompareTo(f1.FriendTrophy);
        }

        //============================
        // for DelegateChatTab
        //============================
        //  reloadSingleFriend = null : reload Contact list fully
        //  reloadSingleFriend = _not NULL_ : 
        //      shouldRemoveSingleFriend = true : remove the given single Friend object from contact list
        //      shouldRemoveSingleFriend = false : add/update the given single Friend object to contact list
        public void reloadFriendList(Friend reloadSingleFriend = null, bool shouldRemoveSingleFriend = false)
        {
            // handle update single friend object
            if (reloadSingleFriend != null)
            {
                // loop the entire contact list to found the singleFriend to update
                foreach (Transform t in chatFriendListPrefab.transform)
                {
                    GameObject child = t.gameObject;
                    FriendCell meCell = child.GetComponent<FriendCell>();
                    // Matching is by FriendUserId; the first match is removed or updated, and the
                    // method returns.
                    if (meCell.friendModel.FriendUserId == reloadSingleFriend.FriendUserId)
                    {
                        // handle remove FriendCell from contact list
                        if (shouldRemoveSingleFriend == true)
                        {
                            Destroy(child);
                            return;
                        }

                        // handle update single FriendCell UI
                        meCell.friendModel = reloadSingleFriend;
                        // The cell takes the new Friend object and redraws, e.g. after its
                        // FriendType changed.
                        meCell.UpdateUI();

                        return;
                    }
                }

                // Not found in contact list -- new friend request from remote user
                Friend friend = reloadSingleFriend;

                // No cell matched, so the friend is appended at the end of the list rather than in
                // trophy order.
                createFriendCell(friend);
                return;
            }

            // otherwise handle update the entire contact list
            // re-populate the entire chatFriendList
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatFriendListPrefab.transform);

            // The three action cells always come first, in this order, before any friend.
            createFriendCell(null, FriendCellType.FacebookInvite);
            createFriendCell(null, FriendCellType.AddFriend);
            createFriendCell(null, FriendCellType.GroupChat);

            // Sorts the shared UserManager list in place, so the new order stays for every other
            // user of that list.
            SingletonManager<UserManager>.Instance.userFriends.Sort(SortByTrophyDescending);

            foreach (Friend f in SingletonManager<UserManager>.Instance.userFriends.ToArray())
            {
                createFriendCell(f);
            }
        }

        private void createFriendCell(Friend friend = null, FriendCellType cellType = FriendCellType.Friend)
        {
            // Every contact cell, friend or action, comes from the same prefab and is told its
            // type; action cells get no friendModel.
            GameObject thisCell = Instantiate(chatFriendCellPrefab, chatFriendListPrefab.transform);
            thisCell.transform.localScale = Vector3.one;
            thisCell.transform.localPosition = Vector3.zero;

            FriendCell newFriendCell = thisCell.GetComponent<FriendCell>();
            newFriendCell.cellType = cellType;
            if (friend != null)
            {
                newFriendCell.friendModel = friend;
            }
            newFriendCell.UpdateUI();

            // The handler captures friend and cellType, so each cell remembers what it opens; the
            // input field is cleared before the pane switches.
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.PointerClick, (data) =>
            {
                // A click that ends a drag only resets scrolling and opens nothing.
                if (!scrolling)
                {
                    // update Chat UI
                    InputField nameField = chatTextFieldPrefab.GetComponent<InputField>();
                    nameField.text = string.Empty;

                    // Load the selected friend
                    if (cellType == FriendCellType.FacebookInvite)
                    {
                        if (SingletonManager<FacebookManager>.Instance.isLoggedIn)
                        {
                            // update invitable friends
                            SingletonManager<FacebookManager>.Instance.InviteFriends();
                        }
                        else
                        {
                            // connect to facebook
                            SingletonManager<FacebookManager>.Instance.Login();
                        }
                    }
                    else if (cellType == FriendCellType.AddFriend)
                    {
                        this.reloadChatForFriendSearch();
                    }
                    else if (cellType == FriendCellType.GroupChat)
                    {
                        this.reloadChat(0, true);
                    }
                    else
                    {
                        // Any other type opens that friend's private conversation.
                        this.reloadChat(friend.FriendUserId);
                    }
                }
                else
                {
                    scrolling = false;
                }
            });

            // The cell's EventTrigger receives drag and scroll events, so each one is passed on to
            // the list's ScrollRect with SendMessage; this keeps the list scrollable by dragging
            // cells.
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.BeginDrag, (data) =>
            {
                scrolling = true;
                chatFriendsGroup.GetComponent<ScrollRect>().SendMessage("OnBeginDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Drag, (data) =>
            {
                chatFriendsGroup.GetComponent<ScrollRect>().SendMessage("OnDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.EndDrag, (data) =>
            {
                chatFriendsGroup.GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
                scrolling = false;
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Scroll, (data) =>
            {
                chatFriendsGroup.GetComponent<ScrollRect>().SendMessage("OnScroll", data);
            });
        }

        //============================
        // for DelegateChatTab
        //============================
        public void reloadChat(int friendUserId, bool isGroupChat = false, bool isFriendSearch = false)
        {
            Friend newFriendModel = null;

            // Ids of 0 or below (group 0, search -1) skip the friend lookup and leave
            // newFriendModel null.
            if (friendUserId > 0)
            {
                newFriendModel = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == friendUserId);

                if (newFriendModel != null)
                {
                    // The selection is set before the message loop, because newMessage only builds
                    // cells that match it.
                    currentSelectedFriendUserId = newFriendModel.FriendUserId;

                    chatFriendChatNameText.text = newFriendModel.Name;

                    // Show only for Friend Type
                    if (newFriendModel.FriendType == FriendType.FriendTypeFriend)
                    {
                        // The delete button is shown only for full friends.
                        chatFriendDeleteButton.SetActive(true);
                    }
                }
            }

            if (isGroupChat == true)
            {
                // Group mode: selection 0 matches messages whose ToUserId is 0 in newMessage.
                currentSelectedFriendUserId = 0;
                chatFriendDeleteButton.SetActive(false);
                chatFriendChatNameText.text = "Group Chat";
            }

            // The pane is emptied in every mode before it is refilled.
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);

            // load private message only
            if (isFriendSearch == false && (isGroupChat == true || newFriendModel.FriendType == FriendType.FriendTypeFriend || newFriendModel.FriendType == FriendType.FriendTypeFacebookFriend))
            {
                // History is loaded only for group chat or for Friend and FacebookFriend types;
                // other types fall to the info panel below. count tracks messages handed to
                // newMessage, which may still drop some.
                int count = 0;

                // Sort list by date, newest first, so the newest are shown; each goes above the later ones
                SingletonManager<MessageManager>.Instance.privateMessageList.Sort(SortByDate);

                // Walks a copy of privateMessageList, now sorted newest first in place. The limit
                // is checked before each message, so up to 41 matching messages are passed on.
                foreach (Message m in SingletonManager<MessageManager>.Instance.privateMessageList.ToArray())
                {
                    if (count > 40)
                    {
                        break;
                    }

                    // Unfriended messages are never listed in the history.
                    if (m.ActivityType == ActivityType.Unfriended)
                    {
                        continue;
                    }

                    // Child count before this message; if newMessage adds a cell, it lands at this
                    // index.
                    int shown = chatListPrefab.transform.childCount;

                    // Group chat takes messages with no recipient (ToUserId 0); a conversation
                    // takes addressed messages from or to the selected friend.
                    if (isGroupChat == true && m.ToUserId == 0)
                    {
                        count++;
                        this.newMessage(m);
                    }
                    else if (isGroupChat == false && m.ToUserId != 0)
                    {
                        if (m.UserId == newFriendModel.FriendUserId || m.ToUserId == newFriendModel.FriendUserId)
                        {
                            this.newMessage(m);
                            count++;
                        }
                    }

                    if (chatListPrefab.transform.childCount > shown)
                    {
                        // Moving each new cell to the top turns the newest-first walk into
                        // oldest-at-top order. E.g. messages from days 3, 2 and 1 give [3], then
                        // [2,3], then [1,2,3].
                        chatListPrefab.transform.GetChild(shown).SetAsFirstSibling();
                    }
                }

                chatTextFieldPrefab.SetActive(true);
                chatSendButtonPrefab.SetActive(true);
                
                chatListPrefab.SetActive(true);

                // When no message was counted, the info panel shows "No Messages" without its
                // buttons.
                if (count == 0)
                {
                    chatFriendInfoPanel.SetActive(true);
                    chatFriendInfoPanelAcceptButton.SetActive(false);
                    chatFriendInfoPanelRejectButton.SetActive(false);
                    chatFriendInfoPanelText.text = "No Messages";
                }
                else
                {
                    chatFriendInfoPanel.SetActive(false);
                }
            }
            else if (isFriendSearch == true)
            {
                // Reverse acts on the UserManager search list itself, not a copy, so the stored
                // results flip order on each call.
                List<User> reversedUserList = SingletonManager<UserManager>.Instance.userSearchResults;
                reversedUserList.Reverse();
                foreach (User u in reversedUserList.ToArray())
                {
                    // Each result becomes a FriendSearchCell in the chat list, which was emptied
                    // above.
                    createFriendSearchChatCell(u);
                }
            }
            else
            {
                // Remaining case: one friend who is not a full friend. Invited shows pending,
                // Approval offers accept and reject buttons, and any other type reads as declined.
                if (newFriendModel.FriendType == FriendType.FriendTypeInvited) // show invited
                {
                    ShowChatInfoPanel("Pending Approval...");
                }
                else if (newFriendModel.FriendType == FriendType.FriendTypeApproval) // show needed approval
                {
                    ShowChatInfoPanel(newFriendModel.Name + " has sent you a friend request", true);
                }
                else // show ignored
                {
                    ShowChatInfoPanel("Friend Request Declined");
                }
            }

        }

        /// <summary>
        /// Switches the pane into friend search: an empty list, no info panel, no delete or send
        /// button, and the text field visible for the search term.
        /// </summary>
        public void reloadChatForFriendSearch()
        {
            Singleton<SharedManager>.Instance.DestroyAllChildObjects(chatListPrefab.transform);
            chatSendButtonPrefab.SetActive(false);

            //hide info panel
            chatFriendInfoPanel.SetActive(false);

            // hide delete button
            chatFriendDeleteButton.SetActive(false);

            chatFriendChatNameText.text = "Add Friends";

            // -1 marks search mode; UserDidInputText only searches in this mode.
            currentSelectedFriendUserId = -1;

            chatTextFieldPrefab.SetActive(true);
            chatSendButtonPrefab.SetActive(false);

            chatListPrefab.SetActive(true);
        }

        public void UserDidInputText(string inputString)
        {
            InputField nameField = chatTextFieldPrefab.GetComponent<InputField>();

            // The inputString argument is not used, and the text is read from the field instead.
            // Non-empty text in search mode starts a user search.
            if (currentSelectedFriendUserId == -1 && nameField.text != null && nameField.text != string.Empty) // if in friend add mode
            {
                SingletonManager<UserManager>.Instance.SearchUsers(nameField.text, (url, message, success, failAction) =>
                {
                    // The callback reloads in search mode whatever the success flag says; -1 skips
                    // the friend lookup in reloadChat.
                    this.reloadChat(-1, false, true);
                });
            }
        }


        //============================
        // for DelegateChatTab
        //============================
        private void ShowChatInfoPanel(string infoPanelMessage, bool showApproveButtons = false)
        {
            // Replaces the chat pane with the message by hiding the list, text field, delete and
            // send buttons; accept and reject appear only when showApproveButtons is true.
            chatFriendInfoPanel.SetActive(true);
            chatFriendInfoPanelAcceptButton.SetActive(false);
            chatFriendInfoPanelRejectButton.SetActive(false);

            chatTextFieldPrefab.SetActive(false);
            chatFriendDeleteButton.SetActive(false);
            chatSendButtonPrefab.SetActive(false);

            chatListPrefab.SetActive(false);

            chatFriendInfoPanelText.text = infoPanelMessage;

            if (showApproveButtons == true)
            {
                chatFriendInfoPanelAcceptButton.SetActive(true);
                chatFriendInfoPanelRejectButton.SetActive(true);
            }
        }


        //============================
        // for reloadChat -- createCell receiver
        //============================
        public void newMessage(Message thisMessage)
        {
            // Serves both live messages from MessageManager and the replay in reloadChat; only
            // private messages from unblocked senders pass.
            if (thisMessage.MessageType != MessageType.Private) return;

            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(thisMessage.UserId)) return;

            // only show friend removed message if it comes after the user's last login
            if (thisMessage.ActivityType == ActivityType.Unfriended && thisMessage.MessageDate > SingletonManager<UserManager>.Instance.user.LastLoginDate)
            {
                // An Unfriended message newer than the last login removes that friend from the
                // shared list and the contact list. It shows "Friend Removed" if that conversation
                // is open and never becomes a cell.
                Friend friend = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == thisMessage.UserId);
                if (friend != null)
                {
                    SingletonManager<UserManager>.Instance.userFriends.Remove(friend);
                    reloadFriendList(friend, true);
                }

                if (thisMessage.UserId == currentSelectedFriendUserId)
                {
                    ShowChatInfoPanel("Friend Removed", false);
                }
                return;
            }

            // Invitations addressed to someone other than the local user are dropped.
            if (thisMessage.ActivityType == ActivityType.Invited && thisMessage.ToUserId != SingletonManager<UserManager>.Instance.user.Id)
            {
                return;
            }

            // in private chat mode, only if FromUserId or ToUserId equal userCellModel.UserId
            if (thisMessage.UserId == currentSelectedFriendUserId || thisMessage.ToUserId == currentSelectedFriendUserId)
            {
                // A cell is built when the message is from or to the selected user. E.g. with
                // selection 42, a message from 42 or to 42 shows, while with selection -1 (search)
                // ordinary messages match neither test.
                createFriendChatCell(thisMessage);
            }

            // in group chat mode
            else if (currentSelectedFriendUserId == 0 && thisMessage.ToUserId == 0)
            {
                // Group mode shows messages sent to no one (ToUserId 0).
                createFriendChatCell(thisMessage);
            }

            // Found new invited friend 
            if (thisMessage.ActivityType == ActivityType.Invited && thisMessage.MessageDate > SingletonManager<UserManager>.Instance.user.LastLoginDate)
            {
                // A new invitation from someone not yet in userFriends refetches friends through
                // UserManager, and the callback rebuilds the whole contact list whatever it
                // reports.
                Friend friend = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == thisMessage.UserId);
                if (friend == null)
                {
                    SingletonManager<UserManager>.Instance.GetFriends((url, message, success, failAction) =>
                    {
                        this.reloadFriendList();
                    });
                }
            }
        }

        private void createFriendSearchChatCell(User user)
        {
            // Search result cells go into the chat list and forward drags to the chat pane's
            // scroll rect; no click handler is set on them here.
            GameObject thisCell = Instantiate(chatFriendSearchCellPrefab, chatListPrefab.transform);
            thisCell.transform.localScale = Vector3.one;
            thisCell.transform.localPosition = Vector3.zero;

            FriendSearchCell newChatCell = thisCell.GetComponent<FriendSearchCell>();
            newChatCell.userModel = user;
            newChatCell.UpdateUI(false);

            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.BeginDrag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnBeginDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Drag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.EndDrag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Scroll, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnScroll", data);
            });

            // StartCoroutine needs an active object, so a hidden tab skips the scroll.
            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetScrollToBottom(chatFriendChatGroup));
            }
        }

        private void createFriendChatCell(Message thisMessage)
        {
            // Any chat cell hides the info panel, e.g. replacing "No Messages" when the first
            // message arrives.
            chatFriendInfoPanel.SetActive(false);

            GameObject thisCell = Instantiate(chatCellPrefab, chatListPrefab.transform);
            thisCell.transform.localScale = Vector3.one;
            thisCell.transform.localPosition = Vector3.zero;

            FriendChatCell newChatCell = thisCell.GetComponent<FriendChatCell>();
            newChatCell.messageModel = thisMessage;
            newChatCell.shouldShowAllianceDetails = false;
            newChatCell.UpdateUI();

            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.BeginDrag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnBeginDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Drag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.EndDrag, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
            });
            Singleton<SharedManager>.Instance.SetEventTrigger(thisCell, EventTriggerType.Scroll, (data) =>
            {
                chatFriendChatGroup.GetComponent<ScrollRect>().SendMessage("OnScroll", data);
            });

            if (this.isActiveAndEnabled)
            {
                StartCoroutine(ResetScrollToBottom(chatFriendChatGroup));
            }
        }

        public void newFriend(Friend friend)
        {
            // Adds or updates the contact cell. If that friend's pane is open, it is rebuilt so it
            // reflects the new FriendType, e.g. from pending to chat.
            reloadFriendList(friend);

            if (currentSelectedFriendUserId == friend.FriendUserId)
            {
                reloadChat(friend.FriendUserId);
            }
        }

        private System.Collections.IEnumerator ResetScrollToBottom(GameObject scrollGroup)
        {
            // Waits one frame for the layout before scrolling to the bottom.
            yield return null;
            scrollGroup.GetComponent<ScrollRect>().verticalNormalizedPosition = 0f;
        }


        //============================
        // Send Message to Server
        //============================
        public void SendChatMessage()
        {
            InputField chatInput = chatTextFieldPrefab.GetComponent<InputField>();

            if (chatInput.text != null && chatInput.text != string.Empty)
            {
                // A null selection sends with id 0, the group chat id.
                SingletonManager<MessageManager>.Instance.sendPrivateMessage(chatInput.text, currentSelectedFriendUserId ?? 0);
                chatInput.text = string.Empty;
            }
        }

        //============================
        // Delete Friend
        //============================
        public void DeleteFriend()
        {
            // Only a positive selection names a friend, so 0 (group) and -1 (search) are ignored;
            // the contact list itself is not changed here.
            if (currentSelectedFriendUserId != null && currentSelectedFriendUserId > 0)
            {
                SingletonManager<UserManager>.Instance.RemoveFriend((int)currentSelectedFriendUserId);
                chatFriendDeleteButton.SetActive(false);
            }
        }

        public void friendRemoved(int friendUserId)
        {
            // Handles the remove event like a newer Unfriended message: it drops the friend from
            // the shared list, destroys the cell, and shows "Friend Removed" if that conversation
            // is open.
            Friend friend = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == friendUserId);
            if (friend != null)
            {
                SingletonManager<UserManager>.Instance.userFriends.Remove(friend);
                reloadFriendList(friend, true);
            }

            if (friendUserId == currentSelectedFriendUserId)
            {
                ShowChatInfoPanel("Friend Removed", false);
            }
        }

        //============================
        // Accept and Decline Friend Request
        //============================
        public void AcceptFriendRequest()
        {
            // Removing and re-adding moves the friend to the end of userFriends with type Friend;
            // the trophy sort restores the order on the next full reload. The contact cell is not
            // refreshed here.
            Friend friend = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == currentSelectedFriendUserId);
            if (friend != null)
            {
                SingletonManager<UserManager>.Instance.userFriends.Remove(friend);
                friend.FriendType = FriendType.FriendTypeFriend;
                SingletonManager<UserManager>.Instance.userFriends.Add(friend);
            }
            // After the accept call, the panel shows progress text and hides its accept and reject
            // buttons.
            SingletonManager<UserManager>.Instance.AcceptFriend((int)currentSelectedFriendUserId);
            chatFriendInfoPanelText.text = "Accepting friend request...";
            chatFriendInfoPanelAcceptButton.SetActive(false);
            chatFriendInfoPanelRejectButton.SetActive(false);
        }

        public void DeclineFriendRequest()
        {
            // Moves the friend to the end of the list as with accepting, but with type Ignore and
            // the contact cell updated right away; declining also calls ReportUser for that user.
            Friend friend = SingletonManager<UserManager>.Instance.userFriends.Find(f => f.FriendUserId == currentSelectedFriendUserId);
            if (friend != null)
            {
                SingletonManager<UserManager>.Instance.userFriends.Remove(friend);
                friend.FriendType = FriendType.FriendTypeIgnore;
                SingletonManager<UserManager>.Instance.userFriends.Add(friend);
                reloadFriendList(friend);
            }
            SingletonManager<UserManager>.Instance.ReportUser((int)currentSelectedFriendUserId);
            chatFriendInfoPanelText.text = "Friend Request Ignored";
            chatFriendInfoPanelAcceptButton.SetActive(false);
            chatFriendInfoPanelRejectButton.SetActive(false);
        }
    }
}
