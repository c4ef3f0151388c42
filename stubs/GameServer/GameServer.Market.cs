// Stand-in for the game's server: market purchases, payments, inbox rewards and a new player's welcome, written from the client's calls.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] marketRoutes = { "MarketService/PurchaseItem", "UserService/MakePayment", "MessageService/CollectReward" };

        // A new player: the starter inbox and the friend requests of the seed.
        static void Welcome(XElement starter, int userId)
        {
            foreach (XElement record in starter.Element("Messages")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                XElement message = new XElement(record.Name, record.Attributes(), new XAttribute("MessageId", NextId("Message")), new XAttribute("ToUserId", userId), new XAttribute("MessageDate", Now()));
                Container("Messages").Add(message);
            }
            foreach (XElement request in starter.Element("Friendships")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                int from = (int)request.Attribute("UserId");
                Container("Friendships").Add(new XElement("Friendship", new XAttribute("UserId", from), new XAttribute("FriendUserId", userId), new XAttribute("FriendType", "FriendTypeInvited")),
                    new XElement("Friendship", new XAttribute("UserId", userId), new XAttribute("FriendUserId", from), new XAttribute("FriendType", "FriendTypeApproval")));
                Say(from, "private", "Private", (string)UserOf(from).Attribute("Name") + " has sent you a friend request", userId, "Invited");
            }
        }

        static XElement MarketAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            if (ship == null)
                return Fail(action, "Ship not found");
            int shipId = (int)ship.Attribute("ShipId");
            int userId = (int)user.Attribute("Id");
            switch (path)
            {
                case "MarketService/PurchaseItem":
                    XElement sale = Container("Sales").Elements().FirstOrDefault(s => (string)s.Attribute("SaleId") == q["saleId"]);
                    XElement offer = Container("Messages").Elements().FirstOrDefault(m => (string)m.Attribute("MessageType") == "Market" && (string)m.Attribute("SaleId") == q["saleId"]);
                    if (sale == null || offer == null)
                        return Fail(action, "Sale not found");
                    if ((bool?)sale.Attribute("Sold") == true)
                        return Fail(action, "This item has already been sold");
                    if ((int)sale.Attribute("UserId") == userId)
                        return Fail(action, "You cannot buy your own item");
                    sale.SetAttributeValue("Sold", true);
                    XElement item = Give(shipId, (int)sale.Attribute("ItemDesignId"), (int)sale.Attribute("Quantity"));
                    XElement sold = new XElement(offer);
                    sold.SetAttributeValue("MessageId", NextId("Message"));
                    sold.SetAttributeValue("ActivityType", "MarketSold");
                    sold.SetAttributeValue("MessageString", ((string)offer.Attribute("MessageString")).Replace("Selling", "Sold"));
                    sold.SetAttributeValue("MessageDate", Now());
                    Container("Messages").Add(sold);
                    Push("market", "message", sold.ToString(SaveOptions.DisableFormatting));
                    Say(userId, "system", "System", (string)sold.Attribute("MessageString") + " to " + (string)user.Attribute("Name"), (int)sale.Attribute("UserId"), "MarketSold", (string)offer.Attribute("ActivityArgument"));
                    return new XElement(action, new XElement("Items", new XElement(item)));
                case "UserService/MakePayment":
                    int amount = int.Parse(q["amount"]);
                    if (q["currency"] == "Starbux")
                        return Pay(user, amount) ? new XElement(action, new XElement(user)) : Fail(action, "Not enough Starbux");
                    XElement[] paid = q["currency"] == "Mineral" ? Spend(shipId, amount, 0) : Spend(shipId, 0, amount);
                    return paid == null ? Fail(action, "Not enough " + q["currency"]) : new XElement(action, new XElement("Items", paid));
                case "MessageService/CollectReward":
                    XElement message = Container("Messages").Elements().FirstOrDefault(m => (string)m.Attribute("MessageId") == q["messageId"]
                        && (string)m.Attribute("MessageType") == "System" && (int)m.Attribute("ToUserId") == userId);
                    string activity = (string)message?.Attribute("ActivityType");
                    if (activity == "RewardCollected")
                        return Fail(action, "This reward has already been collected");
                    if (activity != "Reward" && activity != "MarketSold")
                        return Fail(action, "Reward not found");
                    message.SetAttributeValue("ActivityType", "RewardCollected");
                    return new XElement(action, Grant(((string)message.Attribute("ActivityArgument")).Split(':'), user, shipId));
            }
            return null;
        }

        // Grants a reward "kind:value" and answers what it became.
        static XElement Grant(string[] reward, XElement user, int shipId)
        {
            string[] parts = reward[1].Split('x');
            int n = int.Parse(parts[parts.Length - 1]);
            switch (reward[0])
            {
                case "starbux":
                    user.SetAttributeValue("Credits", ((int?)user.Attribute("Credits") ?? 0) + n);
                    return new XElement(user);
                case "mineral":
                case "gas":
                    string type = reward[0] == "gas" ? "Gas" : "Mineral";
                    XElement resource = ResourceItem(shipId, type);
                    resource.SetAttributeValue("Quantity", Math.Min((int)resource.Attribute("Quantity") + n, Capacity(shipId, type)));
                    return new XElement(resource);
                case "item":
                    int stored = Container("Items").Elements("Item").Where(i => (int?)i.Attribute("ShipId") == shipId
                        && !new[] { "Mineral", "Gas" }.Contains((string)DesignOf("ItemDesigns", "ItemDesignId", (string)i.Attribute("ItemDesignId"))?.Attribute("ItemType"))).Sum(i => (int)i.Attribute("Quantity"));
                    return new XElement(Give(shipId, int.Parse(parts[0]), Math.Max(0, Math.Min(n, Capacity(shipId, "Storage") - stored))));
                case "room":
                    XElement room = new XElement("Room", new XAttribute("RoomId", NextId("Room")), new XAttribute("ShipId", shipId), new XAttribute("RoomDesignId", n),
                        new XAttribute("Row", 0), new XAttribute("Column", 0), new XAttribute("RoomStatus", "Inventory"));
                    Container("Rooms").Add(room);
                    return new XElement(room);
                default:
                    XElement character = new XElement("Character", new XAttribute("CharacterId", NextId("Character")),
                        new XAttribute("CharacterName", (string)DesignOf("CharacterDesigns", "CharacterDesignId", n.ToString()).Attribute("CharacterDesignName")),
                        new XAttribute("CharacterDesignId", n), new XAttribute("Level", 1), new XAttribute("RoomId", 0), new XAttribute("ShipId", shipId), new XAttribute("OwnerShipId", shipId));
                    Container("Characters").Add(character);
                    return new XElement(character);
            }
        }
    }
}
