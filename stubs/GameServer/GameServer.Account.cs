// Stand-in for the game's server: the account actions of the options dialog (log in, register), written from the client's calls.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] accountRoutes = { "UserService/RegisterUser" };

        static XElement Holder(NameValueCollection q)
        {
            return Container("Users").Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("Email"), q["email"], StringComparison.OrdinalIgnoreCase));
        }

        // On success this device logs in as that account from now on.
        static XElement EmailLogin(string action, NameValueCollection q)
        {
            var holder = Holder(q);
            if (holder == null || (string)holder.Attribute("Password") != q["password"])
                return Fail(action, "Login failed");
            foreach (var user in Container("Users").Elements("User").Where(u => (string)u.Attribute("DeviceKey") == q["deviceKey"]))
                user.SetAttributeValue("DeviceKey", null);
            holder.SetAttributeValue("DeviceKey", q["deviceKey"]);
            return DeviceLogin(action, q["deviceKey"], null);
        }

        static XElement RegisterUser(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            var holder = Holder(q);
            if (holder != null && holder != user)
                return Fail(action, "This e-mail address is already registered");
            user.SetAttributeValue("Email", q["email"]);
            user.SetAttributeValue("Password", q["password"]);
            return new XElement(action, new XElement(user));
        }
    }
}
