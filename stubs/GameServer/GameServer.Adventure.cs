// Stand-in for the game's server: the mission battles of AdventureScene (scan, outcome and rewards), written from the client's calls.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] adventureRoutes = { "BattleService/ScanBattle", "BattleService/FinalizeBattle" };

        static XElement AdventureAction(string path, string action, NameValueCollection q)
        {
            if (q["accessToken"] == null || !tokens.TryGetValue(q["accessToken"], out int userId))
                return Fail(action, "Invalid access token");
            var user = Container("Users").Elements("User").First(u => (int)u.Attribute("Id") == userId);
            int shipId = (int)ShipOf(userId).Attribute("ShipId");
            int credits = (int?)user.Attribute("Credits") ?? 0;
            var battle = Container("Battles").Elements("Battle").FirstOrDefault(b => (string)b.Attribute("BattleId") == q["battleId"] && b.Attribute("MissionDesignId") != null);
            if (battle == null)
                return Fail(action, "Battle not found");
            if (path == "BattleService/ScanBattle")
            {
                if (credits < 2)
                    return Fail(action, "Not enough starbux");
                user.SetAttributeValue("Credits", credits - 2);
                return new XElement(action, new XElement(user));
            }
            var record = new XElement("Battle", new XAttribute("BattleId", Container("Battles").Elements().Max(b => (int)b.Attribute("BattleId")) + 1),
                battle.Attribute("MissionDesignId"), new XAttribute("AttackingUserId", userId), new XAttribute("DefendingUserId", 0), new XAttribute("Outcome", q["outcome"]));
            Container("Battles").Add(record);
            var items = new XElement("Items");
            if (q["outcome"] == "AttackerWon")
            {
                var missionEvent = Container("MissionDesigns").Descendants("MissionEvent").FirstOrDefault(e => (string)e.Attribute("MissionDesignId") == (string)battle.Attribute("MissionDesignId"));
                if (missionEvent != null)
                {
                    foreach (string n in new[] { "1", "2" })
                    {
                        if ((int)missionEvent.Attribute("RewardItemDesignId" + n) != 0)
                            items.Add(new XElement(Give(shipId, (int)missionEvent.Attribute("RewardItemDesignId" + n), (int)missionEvent.Attribute("RewardItemQuantity" + n))));
                    }
                    user.SetAttributeValue("Credits", credits + (int)missionEvent.Attribute("StarbuxReward"));
                }
                else
                {
                    foreach (string resource in new[] { "Mineral", "Gas" })
                    {
                        var design = Container("ItemDesigns").Elements().First(d => (string)d.Attribute("ItemType") == resource);
                        items.Add(new XElement(Give(shipId, (int)design.Attribute("ItemDesignId"), (int)battle.Attribute(resource == "Gas" ? "WinGasResult" : "WinMineralsResult"))));
                    }
                    user.SetAttributeValue("Trophy", ((int?)user.Attribute("Trophy") ?? 0) + (int)battle.Attribute("WinTrophyResult"));
                }
            }
            return new XElement(action, record, items, new XElement(user));
        }
    }
}
