// Stand-in for the game's server: the account actions of the options dialog (log in, register), written from the client's calls.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] accountRoutes = { "UserService/UserEmailPasswordAuthorize", "UserService/RegisterUser" };

        static XElement AccountAction(string path, string action, NameValueCollection q)
        {
            string email = (q["email"] ?? "").Trim();
            string password = Hash(q["password"]);
            var holder = Container("Users").Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("Email"), email, StringComparison.OrdinalIgnoreCase));
            if (path == "UserService/UserEmailPasswordAuthorize")
            {
                if (holder == null || (string)holder.Attribute("Password") != password || string.IsNullOrEmpty(q["deviceKey"]))
                    return Fail(action, "Login failed");
                foreach (var user in Container("Users").Elements("User").Where(u => (string)u.Attribute("DeviceKey") == q["deviceKey"]))
                    user.SetAttributeValue("DeviceKey", null);
                holder.SetAttributeValue("DeviceKey", q["deviceKey"]);
                return DeviceLogin(action, q["deviceKey"], null);
            }
            if (q["accessToken"] == null || !tokens.TryGetValue(q["accessToken"], out int userId))
                return Fail(action, "Invalid access token");
            var player = Container("Users").Elements("User").First(u => (int)u.Attribute("Id") == userId);
            if (email == "" || holder != null && holder != player)
                return Fail(action, "This e-mail address is already registered");
            player.SetAttributeValue("Email", email);
            player.SetAttributeValue("Password", password);
            return new XElement(action, new XElement(player));
        }

        public static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }
    }
}
