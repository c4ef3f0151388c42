// Stand-in for the game's server: alliances (search, join, members, membership, settings), written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] allianceRoutes = { "AllianceService/SearchAlliances", "AllianceService/GetAlliance", "AllianceService/ListUsers", "AllianceService/JoinAlliance",
            "AllianceService/SetMembership", "AllianceService/LeaveAlliance", "AllianceService/UpdateAlliance" };

        static readonly List<string> memberships = new List<string> { "None", "Noob", "Applicant", "Member", "CoFounder", "Founder" };

        const int Applicant = 2, Member = 3, CoFounder = 4, Founder = 5;

        static XElement AllianceAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            var alliance = AllianceOf(q["allianceId"] ?? (string)user.Attribute("AllianceId"));
            int rank = Rank(user);
            switch (path)
            {
                case "AllianceService/SearchAlliances":
                    string text = q["searchText"] ?? "";
                    var found = Container("Alliances").Elements("Alliance").Select(Counted)
                        .Where(a => ((string)a.Attribute("AllianceName")).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderBy(a => (int)a.Attribute("Ranking"));
                    return new XElement(action, new XElement("Alliances", found.Skip(int.Parse(q["skip"])).Take(int.Parse(q["take"]))));
                case "AllianceService/GetAlliance":
                    return alliance == null ? Fail(action, "Alliance not found") : new XElement(action, new XElement("Alliances", Counted(alliance)));
                case "AllianceService/ListUsers":
                    var members = Container("Users").Elements("User").Where(u => (string)u.Attribute("AllianceId") == q["allianceId"] && Rank(u) >= Applicant)
                        .OrderByDescending(Rank).ThenByDescending(u => (int?)u.Attribute("Trophy") ?? 0).Skip(int.Parse(q["skip"])).Take(int.Parse(q["take"]));
                    return new XElement(action, new XElement("Users", members.Select(PublicUser)));
                case "AllianceService/JoinAlliance":
                    if (alliance == null)
                        return Fail(action, "Alliance not found");
                    if (rank >= Applicant)
                        return Fail(action, "You are already in an alliance.");
                    if (((int?)user.Attribute("Trophy") ?? 0) < (int)alliance.Attribute("MinTrophyRequired"))
                        return Fail(action, "You need " + alliance.Attribute("MinTrophyRequired").Value + " trophies to join this alliance.");
                    if ((int)Counted(alliance).Attribute("NumberOfMembers") >= 100)
                        return Fail(action, "This alliance is full.");
                    bool approval = (bool)alliance.Attribute("RequiresApproval");
                    user.SetAttributeValue("AllianceId", alliance.Attribute("AllianceId").Value);
                    user.SetAttributeValue("AllianceName", alliance.Attribute("AllianceName").Value);
                    user.SetAttributeValue("AllianceSpriteId", alliance.Attribute("AllianceSpriteId").Value);
                    user.SetAttributeValue("AllianceMembership", approval ? "Applicant" : "Member");
                    AllianceActivity(alliance, user, approval ? "Application" : "Joined", "", approval ? " wants to join the alliance." : " has joined the alliance.");
                    return new XElement(action, new XElement("Alliances", Counted(alliance)));
                case "AllianceService/SetMembership":
                    var target = Container("Users").Elements("User").FirstOrDefault(u => (string)u.Attribute("Id") == q["userId"]);
                    int next = memberships.FindIndex(m => string.Equals(m, q["membershipName"], StringComparison.OrdinalIgnoreCase));
                    if (target == null || alliance == null || rank < Member || Rank(target) < Applicant || (string)target.Attribute("AllianceId") != (string)user.Attribute("AllianceId"))
                        return Fail(action, "This player is not in your alliance.");
                    if (next < 0 || rank <= Rank(target) || next > rank || (next == Founder && rank != Founder))
                        return Fail(action, "You cannot change this player's membership.");
                    if (next == Founder)
                        SetRank(alliance, user, CoFounder);
                    SetRank(alliance, target, next);
                    return new XElement(action, new XElement("Users", PublicUser(target)));
                case "AllianceService/LeaveAlliance":
                    if (alliance == null || rank < Applicant)
                        return Fail(action, "You are not in an alliance.");
                    SetRank(alliance, user, 1);
                    if ((int)Counted(alliance).Attribute("NumberOfMembers") == 0)
                    {
                        foreach (var applicant in Container("Users").Elements("User").Where(u => (string)u.Attribute("AllianceId") == (string)alliance.Attribute("AllianceId")).ToList())
                            SetRank(alliance, applicant, 1);
                        alliance.Remove();
                    }
                    return new XElement(action, new XElement("Users", PublicUser(user)));
                case "AllianceService/UpdateAlliance":
                    if (alliance == null || rank < CoFounder || (string)user.Attribute("AllianceId") != q["allianceId"])
                        return Fail(action, "Only the Founder or a Co-Founder can edit the alliance.");
                    foreach (string name in new[] { "AllianceDescription", "AllianceCountryCode", "AllianceSpriteId", "MinTrophyRequired", "RequiresApproval" })
                    {
                        string value = q[char.ToLowerInvariant(name[0]) + name.Substring(1)];
                        if (value != null)
                            alliance.SetAttributeValue(name, name == "RequiresApproval" ? value.ToLowerInvariant() : value);
                    }
                    AllianceActivity(alliance, user, "AllianceSettingsUpdated", "", " has updated the alliance settings.");
                    return new XElement(action, new XElement("Alliances", Counted(alliance)));
            }
            return null;
        }

        static XElement AllianceOf(string allianceId)
        {
            return Container("Alliances").Elements("Alliance").FirstOrDefault(a => (string)a.Attribute("AllianceId") == allianceId);
        }

        static int Rank(XElement user)
        {
            return Math.Max(0, memberships.IndexOf((string)user.Attribute("AllianceMembership") ?? "None"));
        }

        // Members, trophies and ranking follow the players in the alliance.
        static XElement Counted(XElement alliance)
        {
            foreach (var a in Container("Alliances").Elements("Alliance"))
            {
                var members = Container("Users").Elements("User").Where(u => (string)u.Attribute("AllianceId") == (string)a.Attribute("AllianceId") && Rank(u) >= Member).ToList();
                a.SetAttributeValue("NumberOfMembers", members.Count);
                a.SetAttributeValue("Trophy", members.Sum(u => (int?)u.Attribute("Trophy") ?? 0));
            }
            int trophy = (int)alliance.Attribute("Trophy");
            alliance.SetAttributeValue("Ranking", 1 + Container("Alliances").Elements("Alliance").Count(a => (int)a.Attribute("Trophy") > trophy));
            return new XElement(alliance);
        }

        // An activity message in the alliance's chat channel, stored and pushed as the chat's messages are.
        static void AllianceActivity(XElement alliance, XElement user, string activity, string argument, string text)
        {
            Say((int)user.Attribute("Id"), "alliance-" + alliance.Attribute("AllianceId").Value, "Alliance", user.Attribute("Name").Value + text, 0, activity, argument);
        }

        // Out of the alliance (kicked, rejected, left) a player is a Noob again.
        static void SetRank(XElement alliance, XElement user, int rank)
        {
            if (rank <= 1)
            {
                rank = 1;
                user.SetAttributeValue("AllianceId", 0);
                user.SetAttributeValue("AllianceName", "");
                user.SetAttributeValue("AllianceSpriteId", 0);
            }
            user.SetAttributeValue("AllianceMembership", memberships[rank]);
            AllianceActivity(alliance, user, "MembershipChanged", memberships[rank], rank == 1 ? " has left the alliance." : " is now " + memberships[rank] + ".");
        }
    }
}
