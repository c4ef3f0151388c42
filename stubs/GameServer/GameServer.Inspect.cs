// Stand-in for the game's server: inspecting and scanning another player's ship, written from the client's calls.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] inspectRoutes = { "ShipService/InspectShip", "ShipService/ScanShip" };

        static XElement InspectAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            var target = UserOf(int.Parse(q["userId"]));
            var targetShip = target == null ? null : ShipOf((int)target.Attribute("Id"));
            if (targetShip == null)
                return Fail(action, "Ship not found");
            if (path == "ShipService/ScanShip")
                return Pay(user, 2) ? new XElement(action, new XElement(user)) : Fail(action, "Not enough Starbux");
            string shipId = (string)targetShip.Attribute("ShipId");
            return new XElement(action, PublicUser(target),
                new XElement("Ship", targetShip.Attributes(),
                    new XElement("Rooms", Container("Rooms").Elements().Where(r => (string)r.Attribute("ShipId") == shipId)),
                    new XElement("Characters", Container("Characters").Elements().Where(c => (string)c.Attribute("ShipId") == shipId))));
        }
    }
}
