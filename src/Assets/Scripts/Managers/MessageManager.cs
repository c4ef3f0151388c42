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
            WWWForm form = new WWWForm();
            form.AddField("messageId", messageId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            StartCoroutine(CollectReward(new WWW(Configuration.Instance.ServerUrl + "/MessageService/CollectReward", form), completeAction));
        }

        // The answer is what the reward became: an item with its new total, a room, a character, or the user with the new starbux total.
        private IEnumerator CollectReward(WWW w, Action<ServerMessage, Item, Room, Character> completeAction)
        {
            yield return w;

            if (w.error != string.Empty)
            {
                Debug.LogWarning(w.url + ": " + w.error);
                completeAction(new ServerMessage(LocalizationManager.Instance.GetLocalizedText("Connection Failure.")), null, null, null);
                yield break;
            }
            XElement answer = XElement.Parse(w.text);
            if (answer.Attribute("errorMessage") != null)
            {
                completeAction(new ServerMessage(answer.Attribute("errorMessage").Value), null, null, null);
                yield break;
            }
            Ship ship = ShipManager.Instance.playerShip;
            Item item = null;
            Room room = null;
            Character character = null;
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
            completeAction(null, item, room, character);
        }
    }
}
