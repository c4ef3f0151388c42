// Stand-in for the game's server: chat messages, friends, user search and reports, written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] chatRoutes =
        {
            "MessageService/ListMessagesForChannelKey", "MessageService/ListAllianceMessages", "MessageService/ListPrivateMessages",
            "MessageService/ListActiveMarketplaceMessages", "MessageService/ListSystemMessages", "MessageService/SendMessage",
            "MessageService/SendAllianceMessage", "MessageService/SendPrivateMessage", "FriendService/ListFriends", "FriendService/AddFriend",
            "FriendService/AcceptFriend", "FriendService/RemoveFriend", "UserService/SearchUsers", "UserService/ReportUser",
        };
        const int ListedMessages = 100;

        // Stores a message said by a player and pushes it on its channel (private and system messages on each player's own channel).
        public static XElement Say(int userId, string channel, string type, string text, int toUserId = 0, string activity = "None", string argument = "")
        {
            lock (Sync)
            {
                XElement user = UserOf(userId);
                XElement message = new XElement("Message", new XAttribute("MessageId", NextId("Message")), new XAttribute("Channel", channel),
                    new XAttribute("MessageType", type), new XAttribute("ActivityType", activity), new XAttribute("ActivityArgument", argument),
                    new XAttribute("MessageString", text), new XAttribute("MessageDate", Now()), new XAttribute("UserId", userId),
                    new XAttribute("ToUserId", toUserId), new XAttribute("UserName", (string)user.Attribute("Name")),
                    new XAttribute("UserSpriteId", (int?)user.Attribute("IconSpriteId") ?? 0), new XAttribute("Trophy", (int?)user.Attribute("Trophy") ?? 0),
                    new XAttribute("AllianceId", (int?)user.Attribute("AllianceId") ?? 0), new XAttribute("AllianceName", (string)user.Attribute("AllianceName") ?? ""),
                    new XAttribute("AllianceSpriteId", (int?)user.Attribute("AllianceSpriteId") ?? 0));
                Container("Messages").Add(message);
                string data = message.ToString(SaveOptions.DisableFormatting);
                if (type == "Private" || type == "System")
                {
                    IEnumerable<int> to = toUserId != 0 ? new[] { toUserId } : FriendshipsOf(userId).Select(f => (int)f.Attribute("FriendUserId"));
                    foreach (int id in type == "Private" ? to.Append(userId) : to)
                        Push("private-" + id, "message", data);
                }
                else
                    Push(channel, "message", data);
                return message;
            }
        }

        static IEnumerable<XElement> FriendshipsOf(int userId, string type = "FriendTypeFriend")
        {
            return Container("Friendships").Elements().Where(f => (int)f.Attribute("UserId") == userId && (type == null || (string)f.Attribute("FriendType") == type));
        }

        static XElement Friendship(int userId, int friendUserId)
        {
            return FriendshipsOf(userId, null).FirstOrDefault(f => (int)f.Attribute("FriendUserId") == friendUserId);
        }

        static XElement Messages(string action, Func<XElement, bool> shown)
        {
            List<XElement> list = Container("Messages").Elements().Where(shown).ToList();
            return new XElement(action, new XElement("Messages", list.Skip(Math.Max(0, list.Count - ListedMessages))));
        }

        static XElement ChatAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            int me = (int)user.Attribute("Id");
            int allianceId = (int?)user.Attribute("AllianceId") ?? 0;
            int other = int.TryParse(q["userId"] ?? q["toUserId"], out int o) ? o : 0;
            string name = (string)user.Attribute("Name");
            switch (path)
            {
                case "MessageService/ListMessagesForChannelKey":
                    return Messages(action, m => (string)m.Attribute("Channel") == q["channelKey"]);
                case "MessageService/ListAllianceMessages":
                    return Messages(action, m => allianceId != 0 && (string)m.Attribute("Channel") == "alliance-" + allianceId);
                case "MessageService/ListPrivateMessages":
                    return Messages(action, m => (string)m.Attribute("MessageType") == "Private" && ((int)m.Attribute("UserId") == me || (int)m.Attribute("ToUserId") == me
                        || (int)m.Attribute("ToUserId") == 0 && Friendship(me, (int)m.Attribute("UserId")) != null));
                case "MessageService/ListActiveMarketplaceMessages":
                    return Messages(action, m => (string)m.Attribute("MessageType") == "Market");
                case "MessageService/ListSystemMessages":
                    return Messages(action, m => (string)m.Attribute("MessageType") == "System" && (int)m.Attribute("ToUserId") == me);
                case "MessageService/SendMessage":
                    string channel = q["channel"];
                    return new XElement(action, Say(me, channel, channel.StartsWith("battle-") ? "Battle" : "Public", q["message"]));
                case "MessageService/SendAllianceMessage":
                    if (q["allianceId"] != allianceId.ToString() || Rank(user) < Member)
                        return Fail(action, "You are not a member of this alliance");
                    return new XElement(action, Say(me, "alliance-" + allianceId, "Alliance", q["message"]));
                case "MessageService/SendPrivateMessage":
                    return new XElement(action, Say(me, "private", "Private", q["message"], other));
                case "FriendService/ListFriends":
                    return new XElement(action, new XElement("Friends", FriendshipsOf(me, null).Select(f => new XElement("Friend",
                        new XAttribute("FriendUserId", f.Attribute("FriendUserId").Value), new XAttribute("FriendType", f.Attribute("FriendType").Value),
                        UserOf((int)f.Attribute("FriendUserId")).Attribute("Name"), new XAttribute("FriendTrophy", (int?)UserOf((int)f.Attribute("FriendUserId")).Attribute("Trophy") ?? 0)))));
                case "UserService/SearchUsers":
                    string text = (q["searchString"] ?? "").ToLowerInvariant();
                    return new XElement(action, new XElement("Users", Container("Users").Elements("User").Where(u => ((string)u.Attribute("Name")).ToLowerInvariant().Contains(text))
                        .Take(20).Select(u => new XElement("User", new[] { "Id", "Name", "Trophy", "IconSpriteId", "AllianceName" }.Select(a => u.Attribute(a))))));
            }
            if (UserOf(other) == null || other == me)
                return Fail(action, "User not found");
            XElement mine = Friendship(me, other);
            switch (path)
            {
                case "FriendService/AddFriend":
                    if (mine != null)
                        return Fail(action, "A friend request was already sent");
                    Container("Friendships").Add(new XElement("Friendship", new XAttribute("UserId", me), new XAttribute("FriendUserId", other), new XAttribute("FriendType", "FriendTypeInvited")),
                        new XElement("Friendship", new XAttribute("UserId", other), new XAttribute("FriendUserId", me), new XAttribute("FriendType", "FriendTypeApproval")));
                    Say(me, "private", "Private", name + " has sent you a friend request", other, "Invited");
                    break;
                case "FriendService/AcceptFriend":
                    if ((string)mine?.Attribute("FriendType") != "FriendTypeApproval")
                        return Fail(action, "No friend request from this player");
                    mine.SetAttributeValue("FriendType", "FriendTypeFriend");
                    Friendship(other, me).SetAttributeValue("FriendType", "FriendTypeFriend");
                    break;
                case "FriendService/RemoveFriend":
                    if (mine == null)
                        return Fail(action, "Not friends");
                    mine.Remove();
                    Friendship(other, me)?.Remove();
                    Say(me, "private", "Private", name + " removed you as a friend", other, "Unfriended");
                    break;
                case "UserService/ReportUser":
                    Container("Reports").Add(new XElement("Report", new XAttribute("UserId", me), new XAttribute("ReportedUserId", other), new XAttribute("ReportDate", Now())));
                    break;
            }
            return new XElement(action, new XAttribute("success", "true"));
        }
    }
}
