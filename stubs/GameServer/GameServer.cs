// Stand-in for the game's server (and its push service), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        public static readonly object Sync = new object();
        public static XElement Data { get; private set; }

        static HttpListener listener;
        static readonly Dictionary<string, int> tokens = new Dictionary<string, int>();
        static readonly Dictionary<string, int> issued = new Dictionary<string, int>();

        static readonly Dictionary<string, string> designLists = new Dictionary<string, string>
        {
            ["FileService/ListFiles"] = "Files",
            ["FileService/ListSprites"] = "Sprites",
            ["BackgroundService/ListBackgrounds"] = "Backgrounds",
            ["ShipService/ListAllShipDesigns"] = "ShipDesigns",
            ["RoomService/ListRoomDesigns"] = "RoomDesigns",
            ["RoomService/ListMissileDesigns"] = "MissileDesigns",
            ["RoomDesignSpriteService/ListRoomDesignSprites"] = "RoomDesignSprites",
            ["RoomService/ListRoomDesignPurchase"] = "RoomDesignPurchases",
            ["RoomService/ListCraftDesigns"] = "CraftDesigns",
            ["CharacterService/ListAllCharacterDesigns"] = "CharacterDesigns",
            ["ItemService/ListItemDesigns2"] = "ItemDesigns",
            ["LeagueService/ListLeagues2"] = "Leagues",
            ["AchievementService/ListAchievementDesigns"] = "AchievementDesigns",
            ["MissionService/ListAllMissionDesigns"] = "MissionDesigns",
            ["AnimationService/ListAnimations"] = "Animations",
            ["ResearchService/ListAllResearchDesigns"] = "ResearchDesigns",
            ["TrainingService/ListAllTrainingDesigns"] = "TrainingDesigns",
            ["ChallengeService/ListChallengeDesigns"] = "ChallengeDesigns",
            ["AIService/ListConditionTypes"] = "ConditionTypes",
            ["AIService/ListActionTypes"] = "ActionTypes",
        };

        static readonly Dictionary<string, string> userLists = new Dictionary<string, string>
        {
            ["RoomService/ListRoomsViaAccessToken"] = "Rooms",
            ["RoomService/ListRoomActions"] = "RoomActions",
            ["CharacterService/ListAllCharactersOfUser"] = "Characters",
            ["CharacterService/ListCharacterActions"] = "CharacterActions",
            ["ItemService/ListItemsOfAShip"] = "Items",
            ["ResearchService/ListResearches"] = "Researches",
            ["AchievementService/ListAchievementsOfAUser"] = "Achievements",
            ["BattleService/ListBattles"] = "Battles",
        };

        static readonly HashSet<string> userActions = new HashSet<string>
        {
            "ShipService/GetShipByUserId", "UserService/UpdateUserLanguage", "ItemService/DeleteItem2", "ItemService/ActivateItem",
            "ItemService/CombineItem",
        };

        static readonly Dictionary<string, string> idOf = new Dictionary<string, string>
        {
            ["User"] = "Id", ["Ship"] = "ShipId", ["Room"] = "RoomId", ["Character"] = "CharacterId", ["Item"] = "ItemId",
            ["Research"] = "ResearchId", ["Achievement"] = "AchievementId", ["Event"] = "Id",
            ["Message"] = "MessageId", ["Battle"] = "BattleId",
        };

        static readonly byte[] blankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static void Start(int port)
        {
            Start(port, Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "Seed.xml"));
        }

        public static void Start(int port, string seedPath)
        {
            Stop();
            lock (Sync)
            {
                Data = XDocument.Load(seedPath).Root;
                if (Data.Element("Events") == null)
                    Data.Add(new XElement("Events"));
                tokens.Clear();
                issued.Clear();
            }
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            listener = l;
            new Thread(() => Serve(l)) { IsBackground = true, Name = "GameServer" }.Start();
        }

        public static void Stop()
        {
            if (listener == null)
                return;
            listener.Close();
            listener = null;
        }

        public static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return port;
        }

        public static void Push(string channel, string eventName, string data)
        {
            lock (Sync)
            {
                Data.Element("Events").Add(new XElement("Event", new XAttribute("Id", NextId("Event")),
                    new XAttribute("Channel", channel), new XAttribute("EventName", eventName), new XAttribute("Data", data ?? "")));
            }
        }

        static void Serve(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Respond(ctx));
            }
        }

        static void Respond(HttpListenerContext ctx)
        {
            int status = 200;
            string type = "text/xml; charset=utf-8";
            byte[] body;
            try
            {
                var fields = new NameValueCollection(ctx.Request.QueryString);
                if (ctx.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                        foreach (string key in form)
                            fields[key] = form[key];
                    }
                }
                object answer;
                lock (Sync)
                    answer = Handle(ctx.Request.Url.AbsolutePath.Trim('/'), fields);
                if (answer is XElement x)
                    body = Encoding.UTF8.GetBytes(x.ToString(SaveOptions.DisableFormatting));
                else if (answer is byte[] bytes)
                {
                    body = bytes;
                    type = "application/octet-stream";
                }
                else
                {
                    status = 404;
                    type = "text/plain";
                    body = new byte[0];
                }
            }
            catch (Exception e)
            {
                status = 500;
                type = "text/plain";
                body = Encoding.UTF8.GetBytes(e.ToString());
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        static object Handle(string path, NameValueCollection q)
        {
            var file = Container("Files").Elements().FirstOrDefault(f => path == (string)f.Attribute("AwsFilename")
                || path.EndsWith("/" + (string)f.Attribute("AwsFilename")));
            if (file != null)
                return FileBytes(file);
            var parts = path.Split('/');
            if (parts.Length != 2)
                return null;
            string action = parts[1];
            if (designLists.TryGetValue(path, out var designs))
                return new XElement(action, new XElement(Container(designs)));
            switch (path)
            {
                case "SettingService/GetLatestVersion":
                    return new XElement(action, new XElement(Data.Element("Setting")));
                case "UserService/DeviceLogin":
                    return DeviceLogin(action, q["deviceKey"], q["languageKey"]);
                case "FileService/DownloadFile":
                    file = Container("Files").Elements().FirstOrDefault(f => (string)f.Attribute("Id") == q["fileId"]);
                    return file == null ? null : FileBytes(file);
                case "Push/Events":
                    var channels = (q["channels"] ?? "").Split(',');
                    int after = int.TryParse(q["after"], out var a) ? a : 0;
                    return new XElement(action, new XAttribute("LastId", Container("Events").Elements().Max(e => (int?)e.Attribute("Id")) ?? 0), Container("Events").Elements()
                        .Where(e => (int)e.Attribute("Id") > after && channels.Contains((string)e.Attribute("Channel"))));
                case "UserService/UserEmailPasswordAuthorize":
                    return EmailLogin(action, q);
            }
            var areas = new (string[] Routes, Func<string, string, NameValueCollection, XElement, XElement, XElement> Act)[]
            {
                (crewRoutes, CrewAction), (shipRoutes, ShipAction), (marketRoutes, MarketAction), (inspectRoutes, InspectAction), (adventureRoutes, AdventureAction),
                (craftingRoutes, CraftingAction), (allianceRoutes, AllianceAction), (chatRoutes, ChatAction), (challengeRoutes, ChallengeAction), (accountRoutes, RegisterUser),
            };
            var area = areas.FirstOrDefault(r => r.Routes.Contains(path)).Act;
            if (area == null && !userLists.ContainsKey(path) && !userActions.Contains(path))
                return null;
            if (q["accessToken"] == null || !tokens.TryGetValue(q["accessToken"], out int userId))
                return Fail(action, "Invalid access token");
            var user = UserOf(userId);
            var ship = ShipOf(userId);
            if (ship != null)
                SettleShip(ship);
            int shipId = ship == null ? 0 : (int)ship.Attribute("ShipId");
            if (userLists.TryGetValue(path, out var list))
                return new XElement(action, new XElement(list, Container(list).Elements().Where(e => Owns(e, userId, shipId))));
            switch (path)
            {
                case "ShipService/GetShipByUserId":
                    var other = ShipOf(q["userId"] == null ? userId : int.Parse(q["userId"]));
                    return other == null ? Fail(action, "Ship not found") : new XElement(action, new XElement(other));
                case "UserService/UpdateUserLanguage":
                    user.SetAttributeValue("LanguageKey", q["languageKey"]);
                    return new XElement(action, new XElement(user));
            }
            var done = area == null ? null : area(path, action, q, user, ship);
            if (done != null)
                return done;
            var item = Container("Items").Elements("Item").FirstOrDefault(i => (string)i.Attribute("ItemId") == q["itemId"]
                && (int?)i.Attribute("ShipId") == shipId);
            if (item == null)
                return Fail(action, "Item not found");
            int quantity = (int?)item.Attribute("Quantity") ?? 0;
            switch (path)
            {
                case "ItemService/DeleteItem2":
                    int n = int.Parse(q["quantity"] ?? "1");
                    if (n <= 0 || n > quantity)
                        return Fail(action, "Not enough items");
                    Take(item, n);
                    return new XElement(action, new XAttribute("success", "true"));
                case "ItemService/ActivateItem":
                    var design = Container("ItemDesigns").Elements().FirstOrDefault(d => (string)d.Attribute("ItemDesignId") == (string)item.Attribute("ItemDesignId"));
                    string result = ((string)design?.Attribute("ActivationResult") ?? (string)design?.Attribute("RewardString") ?? "").Replace("item:", "");
                    var rewards = result.Split('|').Select(r => r.Split('x')).ToList();
                    if (!rewards.All(r => r.Length == 2 && int.TryParse(r[0], out _) && int.TryParse(r[1], out _)))
                        return Fail(action, "Item cannot be used");
                    Take(item, 1);
                    result = "item:" + string.Join("|", rewards.Select(r => r[0] + "x" + (int)Give(shipId, int.Parse(r[0]), int.Parse(r[1])).Attribute("Quantity")));
                    return new XElement(action, new XAttribute("result", result));
                case "ItemService/CombineItem":
                    int target = int.Parse(q["itemDesignId"]);
                    if (!Container("ItemDesigns").Elements().Any(d => (int?)d.Attribute("ItemDesignId") == target))
                        return Fail(action, "Unknown item design");
                    if (quantity < 2)
                        return Fail(action, "Not enough items to combine");
                    Take(item, 2);
                    return new XElement(action, new XElement("Items", new XElement(item), new XElement(Give(shipId, target, 1))));
            }
            return null;
        }

        private static partial XElement CrewAction(string path, string action, NameValueCollection q, XElement user, XElement ship);

        private static partial XElement ShipAction(string path, string action, NameValueCollection q, XElement user, XElement ship);

        static XElement DeviceLogin(string action, string deviceKey, string languageKey)
        {
            if (string.IsNullOrEmpty(deviceKey))
                return Fail(action, "Missing device key");
            var known = Container("Users").Elements("User").FirstOrDefault(u => (string)u.Attribute("DeviceKey") == deviceKey);
            int userId = known == null ? 0 : (int)known.Attribute("Id");
            if (known == null)
            {
                var starter = Data.Element("Starter") ?? new XElement("Starter");
                var user = new XElement(starter.Element("User") ?? new XElement("User"));
                userId = NextId("User");
                user.SetAttributeValue("Id", userId);
                user.SetAttributeValue("Name", "Player" + userId);
                user.SetAttributeValue("DeviceKey", deviceKey);
                user.SetAttributeValue("LanguageKey", languageKey ?? "en");
                if (user.Attribute("Credits") == null)
                    user.SetAttributeValue("Credits", 100);
                if (user.Attribute("Trophy") == null)
                    user.SetAttributeValue("Trophy", 0);
                Container("Users").Add(user);
                var ship = new XElement(starter.Element("Ship") ?? new XElement("Ship"));
                int shipId = NextId("Ship");
                ship.SetAttributeValue("ShipId", shipId);
                ship.SetAttributeValue("UserId", userId);
                Container("Ships").Add(ship);
                var roomIds = new Dictionary<string, int> { ["0"] = 0 };
                foreach (var name in new[] { "Rooms", "Characters", "Items", "Researches" })
                {
                    foreach (var record in starter.Element(name)?.Elements() ?? Enumerable.Empty<XElement>())
                    {
                        var copy = new XElement(record);
                        copy.SetAttributeValue(idOf[copy.Name.LocalName], NextId(copy.Name.LocalName));
                        if (name == "Rooms")
                            roomIds[(string)record.Attribute("RoomId")] = (int)copy.Attribute("RoomId");
                        if (name == "Characters")
                            copy.SetAttributeValue("RoomId", roomIds[(string)record.Attribute("RoomId") ?? "0"]);
                        if (name == "Researches" || copy.Attribute("UserId") != null)
                            copy.SetAttributeValue("UserId", userId);
                        if (name != "Researches" || copy.Attribute("ShipId") != null)
                            copy.SetAttributeValue("ShipId", shipId);
                        if (name == "Characters")
                            copy.SetAttributeValue("OwnerShipId", shipId);
                        Container(name).Add(copy);
                    }
                }
                Welcome(starter, userId);
            }
            var found = UserOf(userId);
            found.SetAttributeValue("LastLoginDate", Now());
            string token = Guid.NewGuid().ToString();
            tokens[token] = userId;
            return new XElement(action, new XElement("UserLogin", new XAttribute("UserId", userId), new XAttribute("accessToken", token),
                new XAttribute("ServerTime", Now()), new XElement(found)));
        }

        static XElement Container(string name)
        {
            var c = Data.Element(name);
            if (c == null)
                Data.Add(c = new XElement(name));
            return c;
        }

        static XElement UserOf(int userId)
        {
            return Container("Users").Elements("User").FirstOrDefault(u => (int)u.Attribute("Id") == userId);
        }

        // What other players may see of a user.
        static XElement PublicUser(XElement user)
        {
            var copy = new XElement(user);
            foreach (string secret in new[] { "DeviceKey", "Email", "Password" })
                copy.SetAttributeValue(secret, null);
            return copy;
        }

        static XElement ShipOf(int userId)
        {
            return Container("Ships").Elements("Ship").FirstOrDefault(s => (int?)s.Attribute("UserId") == userId);
        }

        static bool Owns(XElement e, int userId, int shipId)
        {
            if (e.Attribute("ShipId") != null)
                return (int)e.Attribute("ShipId") == shipId;
            return new[] { "UserId", "AttackingUserId", "DefendingUserId" }.Any(a => (int?)e.Attribute(a) == userId);
        }

        static int NextId(string element)
        {
            string id = idOf[element];
            int max = Data.Descendants(element).Select(e => (int?)e.Attribute(id) ?? 0).DefaultIfEmpty(0).Max();
            issued.TryGetValue(element, out int last);
            return issued[element] = Math.Max(max, last) + 1;
        }

        static void Take(XElement item, int n)
        {
            int left = (int)item.Attribute("Quantity") - n;
            item.SetAttributeValue("Quantity", left);
            if (left <= 0)
                item.Remove();
        }

        static XElement Give(int shipId, int designId, int n)
        {
            var item = Container("Items").Elements("Item").FirstOrDefault(i => (int?)i.Attribute("ShipId") == shipId
                && (int?)i.Attribute("ItemDesignId") == designId);
            if (item == null)
            {
                item = new XElement("Item", new XAttribute("ItemId", NextId("Item")), new XAttribute("ShipId", shipId),
                    new XAttribute("ItemDesignId", designId), new XAttribute("Quantity", 0));
                Container("Items").Add(item);
            }
            item.SetAttributeValue("Quantity", (int)item.Attribute("Quantity") + n);
            return item;
        }

        static byte[] FileBytes(XElement file)
        {
            string name = ((string)file.Attribute("AwsFilename") ?? "").ToLowerInvariant();
            // Every .png, .jpg or .jpeg file gets the same fixed image bytes, and any other file
            // gets an empty body, whatever else its record holds. The game's server sends each
            // file's own content.
            return name.EndsWith(".png") || name.EndsWith(".jpg") || name.EndsWith(".jpeg") ? blankPng : new byte[0];
        }

        static XElement Fail(string action, string message)
        {
            return new XElement(action, new XAttribute("errorMessage", message));
        }

        static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
        }
    }
}
