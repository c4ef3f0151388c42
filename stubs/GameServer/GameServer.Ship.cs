// Stand-in for the game's server: the ship actions of the main scene, written from the client's calls.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] shipRoutes = { "RoomService/UpgradeRoom", "ShipService/UpgradeShip", "ShipService/RushShipUpgrade", "UserService/ConvertStarbuxToResource" };

        private static partial XElement ShipAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            if (ship == null)
                return Fail(action, "Ship not found");
            int shipId = (int)ship.Attribute("ShipId");
            switch (path)
            {
                case "RoomService/UpgradeRoom":
                    var room = Container("Rooms").Elements("Room").FirstOrDefault(r => (string)r.Attribute("RoomId") == q["roomId"] && (int?)r.Attribute("ShipId") == shipId);
                    var roomDesign = DesignOf("RoomDesigns", "RoomDesignId", q["upgradeRoomDesignId"]);
                    if (room == null || roomDesign == null || (string)room.Attribute("RoomStatus") != "Normal"
                        || (string)roomDesign.Attribute("UpgradeFromRoomDesignId") != (string)room.Attribute("RoomDesignId"))
                        return Fail(action, "This room cannot be upgraded");
                    var items = Spend(shipId, (int)roomDesign.Attribute("MineralCost"), (int)roomDesign.Attribute("GasCost"));
                    if (items == null)
                        return Fail(action, "Not enough resources");
                    room.SetAttributeValue("RoomDesignId", roomDesign.Attribute("RoomDesignId").Value);
                    room.SetAttributeValue("RoomStatus", "Upgrading");
                    room.SetAttributeValue("ConstructionStartDate", Now());
                    return new XElement(action, new XElement(room), new XElement("Items", items));
                case "ShipService/UpgradeShip":
                    var current = DesignOf("ShipDesigns", "ShipDesignId", (string)ship.Attribute("ShipDesignId"));
                    var shipDesign = DesignOf("ShipDesigns", "ShipDesignId", q["shipDesignId"]);
                    if (shipDesign == null || (int?)ship.Attribute("UpgradeShipDesignId") > 0 || (int)shipDesign.Attribute("ShipLevel") != (int)current.Attribute("ShipLevel") + 1)
                        return Fail(action, "This ship cannot be upgraded");
                    items = Spend(shipId, (int)shipDesign.Attribute("MineralCost"), 0);
                    if (items == null)
                        return Fail(action, "Not enough resources");
                    ship.SetAttributeValue("UpgradeShipDesignId", shipDesign.Attribute("ShipDesignId").Value);
                    ship.SetAttributeValue("UpgradeStartDate", Now());
                    return new XElement(action, new XElement(ship), new XElement("Items", items));
                case "ShipService/RushShipUpgrade":
                    var upgrade = DesignOf("ShipDesigns", "ShipDesignId", (string)ship.Attribute("UpgradeShipDesignId"));
                    if (upgrade == null)
                        return Fail(action, "No ship upgrade in progress");
                    if (!Pay(user, RushCost(((DateTime)ship.Attribute("UpgradeStartDate")).AddSeconds((int)upgrade.Attribute("UpgradeTime")))))
                        return Fail(action, "Not enough Starbux");
                    ship.SetAttributeValue("ShipDesignId", upgrade.Attribute("ShipDesignId").Value);
                    ship.SetAttributeValue("UpgradeShipDesignId", 0);
                    return new XElement(action, new XElement(ship), new XElement(user));
                case "UserService/ConvertStarbuxToResource":
                    var item = Container("Items").Elements("Item").FirstOrDefault(i => (string)i.Attribute("ItemId") == q["itemId"] && (int?)i.Attribute("ShipId") == shipId);
                    string type = (string)DesignOf("ItemDesigns", "ItemDesignId", (string)item?.Attribute("ItemDesignId"))?.Attribute("ItemType");
                    if ((type != "Mineral" && type != "Gas") || !int.TryParse(q["amount"], out int amount) || !int.TryParse(q["starbuxCost"], out int cost) || amount <= 0 || cost < 0)
                        return Fail(action, "Invalid resource purchase");
                    if (!Pay(user, cost))
                        return Fail(action, "Not enough Starbux");
                    item.SetAttributeValue("Quantity", (int)item.Attribute("Quantity") + amount);
                    return new XElement(action, new XElement(user), new XElement(item));
            }
            return null;
        }

        static void SettleShip(XElement ship)
        {
            var upgrade = DesignOf("ShipDesigns", "ShipDesignId", (string)ship.Attribute("UpgradeShipDesignId"));
            if (upgrade != null && ((DateTime)ship.Attribute("UpgradeStartDate")).AddSeconds((int)upgrade.Attribute("UpgradeTime")) <= DateTime.UtcNow)
            {
                ship.SetAttributeValue("ShipDesignId", upgrade.Attribute("ShipDesignId").Value);
                ship.SetAttributeValue("UpgradeShipDesignId", 0);
            }
            foreach (var room in Container("Rooms").Elements("Room").Where(r => (string)r.Attribute("RoomStatus") == "Upgrading" && (string)r.Attribute("ShipId") == (string)ship.Attribute("ShipId")))
            {
                var design = DesignOf("RoomDesigns", "RoomDesignId", (string)room.Attribute("RoomDesignId"));
                if (((DateTime)room.Attribute("ConstructionStartDate")).AddSeconds((int)design.Attribute("ConstructionTime")) <= DateTime.UtcNow)
                    room.SetAttributeValue("RoomStatus", "Normal");
            }
        }

        static XElement DesignOf(string container, string idName, string id)
        {
            return Container(container).Elements().FirstOrDefault(d => (string)d.Attribute(idName) == id);
        }

        static bool Pay(XElement user, int cost)
        {
            int credits = (int?)user.Attribute("Credits") ?? 0;
            if (cost > credits)
                return false;
            user.SetAttributeValue("Credits", credits - cost);
            return true;
        }

        static int RushCost(DateTime end)
        {
            double seconds = end.Subtract(DateTime.UtcNow).TotalSeconds;
            return seconds <= 0 ? 0 : Math.Max(1, (int)Math.Ceiling(seconds / 300.0));
        }

        static XElement[] Spend(int shipId, int minerals, int gas)
        {
            var items = new[] { "Mineral", "Gas" }.Select(type => ResourceItem(shipId, type)).ToArray();
            int[] costs = { minerals, gas };
            if (Enumerable.Range(0, 2).Any(i => costs[i] > (int)items[i].Attribute("Quantity")))
                return null;
            for (int i = 0; i < 2; i++)
                items[i].SetAttributeValue("Quantity", (int)items[i].Attribute("Quantity") - costs[i]);
            return items;
        }
    }
}
