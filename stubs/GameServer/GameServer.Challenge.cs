// Stand-in for the game's server: live challenges (join, match, loading, cancel) and battles, written from the client's calls.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] challengeRoutes = { "ChallengeService/JoinChallenge", "ChallengeService/CreateChallengeBattle", "ChallengeService/CancelChallenge",
            "ChallengeService/UpdateChallengeLoading", "ChallengeService/CancelChallengeLoading", "BattleService/GetBattle" };

        static XElement ChallengeAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            int userId = (int)user.Attribute("Id");
            var design = DesignOf("ChallengeDesigns", "ChallengeDesignId", q["challengeDesignId"]);
            var battle = DesignOf("Battles", "BattleId", q["battleId"]);
            string id = q["challengeDesignId"];
            switch (path)
            {
                case "ChallengeService/JoinChallenge":
                    if (design == null || (DateTime)design.Attribute("EndDate") <= DateTime.UtcNow)
                        return Fail(action, "This challenge is over");
                    int fee = (int)design.Attribute("EntryFee");
                    if ((bool)design.Attribute("IsFirstFree") && (string)user.Attribute("LastChallengeDesignId") != id)
                        fee = 0;
                    if (!Pay(user, fee))
                        return Fail(action, "Not enough Starbux");
                    user.SetAttributeValue("ChallengeDesignId", id);
                    user.SetAttributeValue("LastChallengeDesignId", id);
                    user.SetAttributeValue("ChallengeWins", 0);
                    user.SetAttributeValue("ChallengeLosses", 0);
                    return new XElement(action, new XElement(user));
                case "ChallengeService/CreateChallengeBattle":
                    if (design == null || (string)user.Attribute("ChallengeDesignId") != id)
                        return Fail(action, "Join the challenge first");
                    var others = Container("Users").Elements("User").Where(u => u != user).ToList();
                    var waiting = others.FirstOrDefault(u => (string)u.Attribute("MatchingChallengeDesignId") == id);
                    var seeded = others.FirstOrDefault(u => u.Attribute("DeviceKey") == null && (string)u.Attribute("ChallengeDesignId") == id && u.Attribute("MatchingChallengeDesignId") == null);
                    if (waiting == null && seeded == null)
                    {
                        user.SetAttributeValue("MatchingChallengeDesignId", id);
                        return new XElement(action);
                    }
                    var attacker = waiting ?? user;
                    var defender = waiting == null ? seeded : user;
                    attacker.SetAttributeValue("MatchingChallengeDesignId", null);
                    battle = new XElement("Battle", new XAttribute("BattleId", NextId("Battle")),
                        new XAttribute("ChallengeDesignId", id), new XAttribute("AttackingUserId", attacker.Attribute("Id").Value), new XAttribute("DefendingUserId", defender.Attribute("Id").Value),
                        new XAttribute("StationShipDesignId", 0), new XAttribute("AttackingProgress", 0), new XAttribute("DefendingProgress", waiting == null ? 100 : 0));
                    Container("Battles").Add(battle);
                    if (waiting != null)
                        PushMessage("private-" + attacker.Attribute("Id").Value, "BattleMatched", battle.Attribute("BattleId").Value);
                    return new XElement(action, BattleOf(battle));
                case "ChallengeService/CancelChallenge":
                    user.SetAttributeValue("MatchingChallengeDesignId", null);
                    return new XElement(action, new XElement(user));
            }
            if (battle == null)
                return Fail(action, "Battle not found");
            if (path == "BattleService/GetBattle")
                return new XElement(action, BattleOf(battle));
            string side = (int)battle.Attribute("AttackingUserId") == userId ? "AttackingProgress" : (int)battle.Attribute("DefendingUserId") == userId ? "DefendingProgress" : null;
            if (side == null || battle.Attribute("Cancelled") != null)
                return Fail(action, "This battle is not loading");
            if (path == "ChallengeService/CancelChallengeLoading")
            {
                battle.SetAttributeValue("Cancelled", "true");
                return new XElement(action);
            }
            battle.SetAttributeValue(side, Math.Max((int)battle.Attribute(side), Math.Min(100, int.Parse(q["percent"]))));
            PushMessage("battle-" + battle.Attribute("BattleId").Value, "BattleLoadProgress", battle.Attribute("AttackingUserId").Value + ":" + battle.Attribute("AttackingProgress").Value
                + "|" + battle.Attribute("DefendingUserId").Value + ":" + battle.Attribute("DefendingProgress").Value);
            return new XElement(action);
        }

        static XElement BattleOf(XElement battle)
        {
            var answer = new XElement("Battle", battle.Attributes());
            foreach (string side in new[] { "Attacking", "Defending" })
            {
                var user = UserOf((int)battle.Attribute(side + "UserId"));
                var ship = ShipOf((int)user.Attribute("Id"));
                string shipId = ship.Attribute("ShipId").Value;
                var rooms = Container("Rooms").Elements("Room").Where(r => (string)r.Attribute("ShipId") == shipId).ToList();
                var roomIds = rooms.Select(r => (string)r.Attribute("RoomId")).ToList();
                answer.Add(new XElement(side + "User", PublicUser(user).Attributes()),
                    new XElement(side + "Ship", ship.Attributes(), new XElement("Rooms", rooms),
                        new XElement("Characters", Container("Characters").Elements("Character").Where(c => (string)c.Attribute("ShipId") == shipId)),
                        new XElement("RoomActions", Container("RoomActions").Elements("RoomAction").Where(a => roomIds.Contains((string)a.Attribute("RoomId"))))));
                answer.SetAttributeValue(side + "ShipXml", new XElement("Items", Container("Items").Elements("Item").Where(i => (string)i.Attribute("ShipId") == shipId)).ToString(SaveOptions.DisableFormatting));
            }
            return answer;
        }

        static void PushMessage(string channel, string activityType, string argument)
        {
            Push(channel, "message", new XElement("Message", new XAttribute("MessageType", "Battle"), new XAttribute("ActivityType", activityType),
                new XAttribute("ActivityArgument", argument), new XAttribute("MessageDate", Now())).ToString(SaveOptions.DisableFormatting));
        }
    }
}
