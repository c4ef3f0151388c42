using System;
using System.Collections.Generic;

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

        protected MessageManager()
        {
        }

        public bool shouldLoadMessagesForChatChannel(ChatChannel channel)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void listMessagesInChannelFromServer(string channel)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void listAllianceMessagesFromServer()
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void listPrivateMessagesFromServer()
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void listActiveMarketplaceMessagesFromServer()
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void listSystemMessageFromServer()
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void sendMessageToChannel(string channel, string text)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void sendMessageToPublicChannel(string text)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void sendAllianceMessage(string text, int allianceId)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void sendPrivateMessage(string text, int toUserId)
        {
            throw new System.NotImplementedException("[Chat]");
        }

        public void collectRewardFromMessage(int messageId, Action<ServerMessage, Item, Room, Character> completeAction)
        {
            throw new System.NotImplementedException("[Chat]");
        }
    }
}
