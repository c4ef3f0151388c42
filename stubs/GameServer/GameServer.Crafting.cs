// Stand-in for the game's server: the factory rooms' build queues, written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] craftingRoutes = { "RoomService/BuyMissile", "RoomService/RushMissileBuild" };

        static XElement CraftingAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            int shipId = (int)ship.Attribute("ShipId");
            var room = Container("Rooms").Elements("Room").FirstOrDefault(r => (string)r.Attribute("RoomId") == q["roomId"] && (int?)r.Attribute("ShipId") == shipId);
            var roomDesign = DesignOf("RoomDesigns", "RoomDesignId", (string)room?.Attribute("RoomDesignId"));
            if (roomDesign == null || (string)room.Attribute("RoomStatus") == "Inventory")
                return Fail(action, "Room not found");
            List<XElement> queue = Queue((string)room.Attribute("ManufactureItemDesignIds"));
            DateTime start = (DateTime?)room.Attribute("ManufactureStartDate") ?? DateTime.UtcNow;
            var given = new List<XElement>();
            if (path == "RoomService/RushMissileBuild")
            {
                if (queue.Count == 0)
                    return Fail(action, "Nothing is being built");
                if (!Pay(user, RushCost(start.AddSeconds(queue.Sum(d => (int)d.Attribute("BuildTime"))))))
                    return Fail(action, "Not enough Starbux");
                given.AddRange(queue.Select(d => Give(shipId, (int)d.Attribute("ItemDesignId"), 1)));
                room.SetAttributeValue("ManufactureItemDesignIds", "");
                room.SetAttributeValue("ManufactureStartDate", Now());
                return new XElement(action, new XElement(room), new XElement(user), new XElement("Items", given.Distinct()));
            }
            List<XElement> wanted = Queue(q["itemDesignIds"]);
            if (wanted == null || wanted.Any(d => (string)d.Attribute("ItemType") != (string)roomDesign.Attribute("ManufactureType"))
                || !DateTime.TryParse(q["startDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime newStart))
                return Fail(action, "Invalid item");
            // Builds that ended before the client's new start date were finished, the rest that left the queue were cancelled.
            var finished = new List<XElement>();
            foreach (var design in queue)
            {
                start = start.AddSeconds((int)design.Attribute("BuildTime"));
                if (start > newStart || start > DateTime.UtcNow)
                    break;
                finished.Add(design);
            }
            int Cost(string name) => wanted.Sum(d => (int)d.Attribute(name)) - queue.Skip(finished.Count).Sum(d => (int)d.Attribute(name));
            var items = Spend(shipId, Cost("MineralCost"), Cost("GasCost"));
            if (items == null)
                return Fail(action, "Not enough resources");
            given.AddRange(finished.Select(d => Give(shipId, (int)d.Attribute("ItemDesignId"), 1)));
            room.SetAttributeValue("ManufactureItemDesignIds", q["itemDesignIds"]);
            room.SetAttributeValue("ManufactureStartDate", newStart.ToString("yyyy-MM-ddTHH:mm:ss"));
            return new XElement(action, new XElement(room), new XElement("Items", items.Concat(given).Distinct()));
        }

        static List<XElement> Queue(string ids)
        {
            var designs = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => DesignOf("ItemDesigns", "ItemDesignId", id)).ToList();
            return designs.Contains(null) ? null : designs;
        }
    }
}
