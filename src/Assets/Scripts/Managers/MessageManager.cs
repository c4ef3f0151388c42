using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class MessageManager : SingletonManager<MessageManager>
    {
        public delegate void NewMessageDelegate(Message message);
        public delegate void NewFriendDelegate(Friend friend);
        public delegate void RemoveFriendDelegate(int friendUserId);

        public MessageManager.NewMessageDelegate newMessageDelegate;
        public MessageManager.NewFriendDelegate newFriendDelegate;
        public MessageManager.RemoveFriendDelegate removeFriendDelegate;

        public List<Message> publicMessageList = new List<Message>();
        public List<Message> allianceMessageList = new List<Message>();
        public List<Message> privateMessageList = new List<Message>();
        public List<Message> marketMessageList = new List<Message>();
        public List<Message> inboxMessageList = new List<Message>();

        private readonly HashSet<ChatChannel> loadedChannels = new HashSet<ChatChannel>();

        protected MessageManager()
        {
        }

        public bool shouldLoadMessagesForChatChannel(ChatChannel channel)
        {
            return !loadedChannels.Contains(channel);
        }

        public void listMessagesInChannelFromServer(string channel)
        {
            StartCoroutine(ListMessages("ListMessagesForChannelKey", "&channelKey=" + Uri.EscapeDataString(channel), ChatChannel.Public, channel));
        }

        public void listAllianceMessagesFromServer()
        {
            string channel = null;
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
        internal void ChannelsClosed()
        {
            loadedChannels.Clear();
        }

        private string UserChannel()
        {
            return "private-" + UserManager.Instance.user.Id;
        }

        private IEnumerator ListMessages(string action, string query, ChatChannel chatChannel, string pushChannel)
        {
            string url = Configuration.Instance.ServerUrl + "/MessageService/" + action + "?accessToken=" + UserManager.Instance.userLogin.accessToken + query;
            WWW w = new WWW(url);

            yield return w;

            if (w.error != string.Empty)
            {
                Debug.LogWarning(action + " failed: " + w.error);
                yield break;
            }
            List<Message> messages = null;
            ReadXML(url, (u, message, success, failAction) =>
            {
                if (!success)
                {
                    Debug.LogWarning(action + " failed: " + message);
                    return;
                }
                loadedChannels.Add(chatChannel);
                foreach (Message m in messages)
                {
                    MessageReceived(m);
                }
                if (pushChannel != null)
                {
                    SingletonManager<PusherManager>.Instance.SubscribeToChannel(pushChannel, "message");
                }
            }, w.text, action, xml => messages = PSObject.DeserializeList<Message>(xml, "Message"));
        }

        // A message listed or pushed: kept in the list of its type and handed on.
        internal void MessageReceived(Message message)
        {
            List<Message> list = ListFor(message.MessageType);
            if (list != null)
            {
                if (list.Exists(m => m.MessageId == message.MessageId))
                {
                    return;
                }
                list.Add(message);
            }
            if (newMessageDelegate != null)
            {
                newMessageDelegate(message);
            }
            int otherUserId = message.UserId == UserManager.Instance.user.Id ? message.ToUserId : message.UserId;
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
            Send("SendAllianceMessage", "allianceId", allianceId.ToString(), text);
        }

        public void sendPrivateMessage(string text, int toUserId)
        {
            Send("SendPrivateMessage", "toUserId", toUserId.ToString(), text);
        }

        private void Send(string action, string field, string value, string text)
        {
            WWWForm form = new WWWForm();
            form.AddField(field, value);
            form.AddField("message", text);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            StartCoroutine(Send(Configuration.Instance.ServerUrl + "/MessageService/" + action, form, action));
        }

        private IEnumerator Send(string url, WWWForm form, string action)
        {
            WWW w = new WWW(url, form);

            yield return w;

            if (w.error != string.Empty || w.text.Contains("errorMessage=\""))
            {
                Debug.LogWarning(action + " failed: " + w.error + w.text);
            }
        }

        public void collectRewardFromMessage(int messageId, Action<ServerMessage, Item, Room, Character> completeAction)
        {
            throw new System.NotImplementedException("[Friends]");
        }
    }
}
