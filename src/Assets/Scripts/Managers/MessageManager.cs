/*
 * Keeps chat messages in one list per message type, fills them from the server per chat channel,
 * takes pushed messages, sends messages and collects message rewards. Listing a channel passes
 * each downloaded message through Keep, marks the channel as loaded and then subscribes to its
 * push channel, so later messages arrive through MessageReceived. Keep drops a message whose id is
 * already in its list, so a message both listed and pushed reaches newMessageDelegate once.
 * ChannelsClosed resets the loaded marks so that each channel is listed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace PixelStarships
{
    public class MessageManager : SingletonManager<MessageManager>
    {
        public delegate void NewMessageDelegate(Message message);
        public delegate void NewFriendDelegate(Friend friend);
        public delegate void RemoveFriendDelegate(int friendUserId);

        /// <summary>
        /// Optional listeners; each is checked for null before it is called.
        /// </summary>
        public MessageManager.NewMessageDelegate newMessageDelegate;
        public MessageManager.NewFriendDelegate newFriendDelegate;
        public MessageManager.RemoveFriendDelegate removeFriendDelegate;

        public List<Message> publicMessageList = new List<Message>();
        public List<Message> allianceMessageList = new List<Message>();
        public List<Message> privateMessageList = new List<Message>();
        public List<Message> marketMessageList = new List<Message>();
        public List<Message> inboxMessageList = new List<Message>();

        /// <summary>
        /// Only listings that succeed add their channel here, so a failed listing is tried again
        /// the next time.
        /// </summary>
        private readonly HashSet<ChatChannel> loadedChannels = new HashSet<ChatChannel>();

        protected MessageManager()
        {
        }

        /// <summary>
        /// True until a listing for this channel has succeeded.
        /// </summary>
        public bool shouldLoadMessagesForChatChannel(ChatChannel channel)
        {
            return !loadedChannels.Contains(channel);
        }

        public void listMessagesInChannelFromServer(string channel)
        {
            // Messages for any channel key are filed as Public. The key is escaped because it goes
            // into the query string.
            StartCoroutine(ListMessages("ListMessagesForChannelKey", "&channelKey=" + Uri.EscapeDataString(channel), ChatChannel.Public, channel));
        }

        public void listAllianceMessagesFromServer()
        {
            string channel = null;
            // With no alliance (id 0) the listing still runs but nothing is subscribed. Example:
            // alliance 42 subscribes to "alliance-42".
            if (UserManager.Instance.user.AllianceId != 0)
            {
                channel = "alliance-" + UserManager.Instance.user.AllianceId;
            }
            StartCoroutine(ListMessages("ListAllianceMessages", string.Empty, ChatChannel.Alliance, channel));
        }

        public void listPrivateMessagesFromServer()
        {
            StartCoroutine(ListMessages("ListPrivateMessages", string.Empty, ChatChannel.Private, UserChannel()));
        }

        public void listActiveMarketplaceMessagesFromServer()
        {
            StartCoroutine(ListMessages("ListActiveMarketplaceMessages", string.Empty, ChatChannel.Market, "market"));
        }

        public void listSystemMessageFromServer()
        {
            StartCoroutine(ListMessages("ListSystemMessages", string.Empty, ChatChannel.Inbox, UserChannel()));
        }

        // Nothing is heard any more (the user's data was cleared): each channel is listed again when the chat opens.
        public void ChannelsClosed()
        {
            loadedChannels.Clear();
        }

        private string UserChannel()
        {
            return "private-" + UserManager.Instance.user.Id;
        }

        /// <summary>
        /// The query must start with "&amp;", because it follows the access token parameter. A
        /// network error only logs a warning, leaving the channel unmarked and unsubscribed.
        /// </summary>
        private IEnumerator ListMessages(string action, string query, ChatChannel chatChannel, string pushChannel)
        {
            string url = Configuration.Instance.ServerUrl + "/MessageService/" + action + "?accessToken=" + UserManager.Instance.userLogin.accessToken + query;
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning(action + " failed: " + w.error);
                yield break;
            }
            List<Message> messages = null;
            ReadXML(url, (u, message, success, failAction) =>
            {
                // A failed parse leaves the channel unmarked, so it is listed again next time.
                if (!success)
                {
                    Debug.LogWarning(action + " failed: " + message);
                    return;
                }
                loadedChannels.Add(chatChannel);
                foreach (Message m in messages)
                {
                    Keep(m);
                }
                // The subscription comes after the listed messages are kept, and only on success.
                if (pushChannel != null)
                {
                    SingletonManager<PusherManager>.Instance.SubscribeToChannel(pushChannel, "message");
                }
            }, w.text, action, xml => messages = PSObject.DeserializeList<Message>(xml, "Message"));
        }

        // A message listed or pushed: kept in the list of its type and handed on, once.
        private bool Keep(Message message)
        {
            // A type with no list is neither stored nor checked for repeats, so it reaches the
            // delegate every time. The method returns false only for a repeated id.
            List<Message> list = ListFor(message.MessageType);
            if (list != null)
            {
                if (list.Exists(m => m.MessageId == message.MessageId))
                {
                    return false;
                }
                list.Add(message);
            }
            if (newMessageDelegate != null)
            {
                newMessageDelegate(message);
            }
            return true;
        }

        // A message that arrives through the push service; a friend request or an unfriending also changes the friends.
        public void MessageReceived(Message message)
        {
            // A message seen before stops here, so a friend request pushed twice adds one friend.
            if (!Keep(message))
            {
                return;
            }
            // The other party. Example: user 7 messages user 9; for user 7 this is 9, and for user
            // 9 it is 7.
            int otherUserId = message.UserId == UserManager.Instance.user.Id ? message.ToUserId : message.UserId;
            // A request becomes a pending Friend only for its recipient, so the sender's own copy
            // changes nothing. An unfriending removes the other party on either side.
            if (message.ActivityType == ActivityType.Invited && message.ToUserId == UserManager.Instance.user.Id && newFriendDelegate != null)
            {
                Friend friend = new Friend();
                friend.FriendUserId = otherUserId;
                friend.Name = message.UserName;
                friend.FriendTrophy = message.Trophy;
                friend.FriendType = FriendType.FriendTypeApproval;
                newFriendDelegate(friend);
            }
            else if (message.ActivityType == ActivityType.Unfriended && removeFriendDelegate != null)
            {
                removeFriendDelegate(otherUserId);
            }
        }

        /// <summary>
        /// Maps each message type to its list, or null for a type with no list.
        /// </summary>
        private List<Message> ListFor(MessageType type)
        {
            switch (type)
            {
                case MessageType.Public:
                    return publicMessageList;
                case MessageType.Alliance:
                    return allianceMessageList;
                case MessageType.Private:
                    return privateMessageList;
                case MessageType.Market:
                    return marketMessageList;
                case MessageType.System:
                    return inboxMessageList;
                default:
                    return null;
            }
        }

        public void sendMessageToChannel(string channel, string text)
        {
            Send("SendMessage", "channel", channel, text);
        }

        public void sendMessageToPublicChannel(string text)
        {
            sendMessageToChannel(Configuration.Instance.PublicChatChannel, text);
        }

        public void sendAllianceMessage(string text, int allianceId)
        {
            // Ids are sent as strings because Send takes a string value.
            Send("SendAllianceMessage", "allianceId", allianceId.ToString(), text);
        }

        public void sendPrivateMessage(string text, int toUserId)
        {
            Send("SendPrivateMessage", "toUserId", toUserId.ToString(), text);
        }

        /// <summary>
        /// The form holds the target field, the text and the access token. A failure is only
        /// logged; the caller gets no result.
        /// </summary>
        private void Send(string action, string field, string value, string text)
        {
            WWWForm form = new WWWForm();
            form.AddField(field, value);
            form.AddField("message", text);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            SingletonManager<ShipManager>.Instance.PostShipAction("/MessageService/" + action, form, error =>
            {
                if (error != null)
                {
                    Debug.LogWarning(action + " failed: " + error.Message);
                }
            });
        }

        public void collectRewardFromMessage(int messageId, Action<ServerMessage, Item, Room, Character> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("messageId", messageId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            StartCoroutine(CollectReward(new WWW(Configuration.Instance.ServerUrl + "/MessageService/CollectReward", form), completeAction));
        }

        // The answer is what the reward became: an item with its new total, a room, a character, or the user with the new starbux total.
        private IEnumerator CollectReward(WWW w, Action<ServerMessage, Item, Room, Character> completeAction)
        {
            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning(w.url + ": " + w.error);
                // On a network error the callback gets a localized connection failure and no
                // objects.
                completeAction(new ServerMessage(LocalizationManager.Instance.GetLocalizedText("Connection Failure.")), null, null, null);
                yield break;
            }
            XElement answer = XElement.Parse(w.text);
            // A root errorMessage attribute means the server refused; its text is passed to the
            // callback.
            if (answer.Attribute("errorMessage") != null)
            {
                completeAction(new ServerMessage(answer.Attribute("errorMessage").Value), null, null, null);
                yield break;
            }
            Ship ship = ShipManager.Instance.playerShip;
            Item item = null;
            Room room = null;
            Character character = null;
            // Children are read by name: a later element with the same name replaces an earlier
            // one, and other names are ignored. An Item is tied to the player's ship. A User only
            // updates the current user's Credits and is not passed on.
            foreach (XElement record in answer.Elements())
            {
                string xml = record.ToString();
                switch (record.Name.LocalName)
                {
                    case "Item":
                        item = PSObject.Deserialize<Item>(xml);
                        item.ship = ship;
                        break;
                    case "Room":
                        room = PSObject.Deserialize<Room>(xml);
                        break;
                    case "Character":
                        character = PSObject.Deserialize<Character>(xml);
                        break;
                    case "User":
                        UserManager.Instance.user.Credits = PSObject.Deserialize<User>(xml).Credits;
                        break;
                }
            }
            // On success the message is null, and any of item, room or character the answer lacked
            // stays null.
            completeAction(null, item, room, character);
        }
    }
}
