// Stand-in for the game's server: the mission battles of AdventureScene (scan, outcome and rewards), written from the client's calls.
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] adventureRoutes = { "BattleService/ScanBattle", "BattleService/FinalizeBattle" };

        static XElement AdventureAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            int shipId = (int)ship.Attribute("ShipId");
            var battle = Container("Battles").Elements("Battle").FirstOrDefault(b => (string)b.Attribute("BattleId") == q["battleId"] && b.Attribute("MissionDesignId") != null);
            if (battle == null)
                return Fail(action, "Battle not found");
            if (path == "BattleService/ScanBattle")
                return Pay(user, 2) ? new XElement(action, new XElement(user)) : Fail(action, "Not enough Starbux");
            var record = new XElement("Battle", new XAttribute("BattleId", NextId("Battle")),
                battle.Attribute("MissionDesignId"), new XAttribute("AttackingUserId", user.Attribute("Id").Value), new XAttribute("DefendingUserId", 0), new XAttribute("Outcome", q["outcome"]));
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
                    user.SetAttributeValue("Credits", (int)user.Attribute("Credits") + (int)missionEvent.Attribute("StarbuxReward"));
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
