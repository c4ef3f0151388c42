// Stand-in for the game's server: the ship actions of the main scene, written from the client's calls.
using System.Collections.Specialized;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] shipRoutes = { };

        private static partial XElement ShipAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            return null;
        }
    }
}
