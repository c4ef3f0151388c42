// Stand-in for the game's server: inspecting and scanning another player's ship, written from the client's calls.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] inspectRoutes = { "ShipService/InspectShip", "ShipService/ScanShip" };
        static readonly string[] publicUserAttributes = { "Id", "Name", "Trophy", "IconSpriteId", "AllianceId", "AllianceName", "AllianceSpriteId" };

        static XElement InspectAction(string path, string action, NameValueCollection q)
        {
            if (q["accessToken"] == null || !tokens.TryGetValue(q["accessToken"], out int userId))
                return Fail(action, "Invalid access token");
            var user = Container("Users").Elements("User").First(u => (int)u.Attribute("Id") == userId);
            var target = Container("Users").Elements("User").FirstOrDefault(u => (string)u.Attribute("Id") == q["userId"]);
            var ship = target == null ? null : ShipOf((int)target.Attribute("Id"));
            if (ship == null)
                return Fail(action, "Ship not found");
            if (path == "ShipService/ScanShip")
            {
                int credits = (int?)user.Attribute("Credits") ?? 0;
                if (credits < 2)
                    return Fail(action, "Not enough Starbux");
                user.SetAttributeValue("Credits", credits - 2);
                return new XElement(action, new XElement(user));
            }
            string shipId = (string)ship.Attribute("ShipId");
            return new XElement(action, new XElement("User", target.Attributes().Where(a => publicUserAttributes.Contains(a.Name.LocalName))),
                new XElement("Ship", ship.Attributes(),
                    new XElement("Rooms", Container("Rooms").Elements().Where(r => (string)r.Attribute("ShipId") == shipId)),
                    new XElement("Characters", Container("Characters").Elements().Where(c => (string)c.Attribute("ShipId") == shipId))));
        }
    }
}
