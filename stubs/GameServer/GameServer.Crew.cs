// Stand-in for the game's server: the crew actions of the main scene, written from the client's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    public static partial class GameServer
    {
        static readonly string[] crewRoutes = { "CharacterService/MoveCharacter", "CharacterService/UpgradeCharacter", "CharacterService/DeleteCharacter", "AllianceService/DonateCharacter" };
        static readonly string[] rarities = { "Common", "Elite", "Unique", "Epic", "Hero", "Special", "Legendary" };
        const int MaxCrewLevel = 40;
        const string LastCrew = "You need to keep at least one crew on your ship to keep it safe and running!";

        private static partial XElement CrewAction(string path, string action, NameValueCollection q, XElement user, XElement ship)
        {
            int shipId = ship == null ? 0 : (int)ship.Attribute("ShipId");
            List<XElement> crew = Container("Characters").Elements("Character").Where(c => (int?)c.Attribute("ShipId") == shipId).ToList();
            XElement character = crew.FirstOrDefault(c => (string)c.Attribute("CharacterId") == q["characterId"]);
            if (character == null)
                return Fail(action, "Character not found");
            bool own = (int?)character.Attribute("OwnerShipId") == shipId;
            int roomId = (int?)character.Attribute("RoomId") ?? 0;
            int onBoard = crew.Count(c => ((int?)c.Attribute("RoomId") ?? 0) != 0);
            XElement design = Container("CharacterDesigns").Elements().FirstOrDefault(d => (string)d.Attribute("CharacterDesignId") == (string)character.Attribute("CharacterDesignId"));
            switch (path)
            {
                case "CharacterService/MoveCharacter":
                    int target = int.Parse(q["roomId"] ?? "0");
                    if (target == 0 && !own)
                        return Fail(action, "You can't remove this crew as it belongs to another player.");
                    if (target == 0 && roomId != 0 && onBoard == 1)
                        return Fail(action, LastCrew);
                    if (target != 0)
                    {
                        XElement room = Container("Rooms").Elements("Room").FirstOrDefault(r => (int?)r.Attribute("RoomId") == target
                            && (int?)r.Attribute("ShipId") == shipId && (string)r.Attribute("RoomStatus") != "Inventory");
                        if (room == null)
                            return Fail(action, "Room not found");
                        int columns = (int)RoomDesignOf(room).Attribute("Columns");
                        if (target != roomId && crew.Count(c => (int?)c.Attribute("RoomId") == target) >= columns)
                            return Fail(action, string.Format("You can only put {0} characters in this room!", columns));
                        if (roomId == 0 && onBoard >= Capacity(shipId, "Bedroom"))
                            return Fail(action, "You don't have enough living space to accommodate this crew member. Build or Upgrade a bedroom to increase space.");
                    }
                    character.SetAttributeValue("RoomId", target);
                    return new XElement(action, new XElement(character));
                case "CharacterService/UpgradeCharacter":
                    int level = (int?)character.Attribute("Level") ?? 1;
                    if (level >= MaxCrewLevel)
                        return Fail(action, "This crew is already at the highest level.");
                    // The client's CharacterLevelUpGasCost table is 50·L·(L+1); LegendaryCharacterLevelUpGasCost is three times that.
                    int cost = ((string)design?.Attribute("Rarity") == "Legendary" ? 150 : 50) * level * (level + 1);
                    int discount = Container("Researches").Elements("Research")
                        .Where(r => (int?)r.Attribute("UserId") == (int)user.Attribute("Id") && (string)r.Attribute("ResearchState") == "Completed")
                        .Select(r => Container("ResearchDesigns").Elements().FirstOrDefault(d => (string)d.Attribute("ResearchDesignId") == (string)r.Attribute("ResearchDesignId")))
                        .Where(d => (string)d?.Attribute("ResearchDesignType") == "CrewLevelUpCost")
                        .Select(d => (int)d.Attribute("Argument")).DefaultIfEmpty(0).Max();
                    cost = cost * (100 - discount) / 100;
                    XElement gas = ResourceItem(shipId, "Gas");
                    if ((int)gas.Attribute("Quantity") < cost)
                        return Fail(action, "Not enough gas");
                    gas.SetAttributeValue("Quantity", (int)gas.Attribute("Quantity") - cost);
                    character.SetAttributeValue("Level", level + 1);
                    return new XElement(action, new XElement(character));
                case "CharacterService/DeleteCharacter":
                    if (!own)
                        return Fail(action, "You can't fire this crew as it belongs to another player.");
                    int rarity = Array.IndexOf(rarities, (string)design?.Attribute("Rarity"));
                    character.Remove();
                    if (rarity < 3)
                    {
                        XElement minerals = ResourceItem(shipId, "Mineral");
                        minerals.SetAttributeValue("Quantity", Math.Min((int)minerals.Attribute("Quantity") + 100, Capacity(shipId, "Mineral")));
                        return new XElement(action, new XElement("Items", new XElement(minerals)));
                    }
                    user.SetAttributeValue("Credits", ((int?)user.Attribute("Credits") ?? 0) + (rarity < 6 ? 25 : 100));
                    return new XElement(action, new XElement(user));
                case "AllianceService/DonateCharacter":
                    if (!own)
                        return Fail(action, "You can't donate this Crew as it belongs to another player.");
                    if (DateTime.TryParse((string)character.Attribute("DeploymentDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime deployed)
                        && deployed.AddHours(24) > DateTime.UtcNow)
                        return Fail(action, "This crew is already on an expedition.");
                    if (roomId != 0 && onBoard == 1)
                        return Fail(action, LastCrew);
                    character.SetAttributeValue("RoomId", 0);
                    character.SetAttributeValue("DeploymentDate", Now());
                    user.SetAttributeValue("CrewDonated", ((int?)user.Attribute("CrewDonated") ?? 0) + 1);
                    return new XElement(action, new XElement(character), new XElement(user));
            }
            return null;
        }

        static XElement RoomDesignOf(XElement room)
        {
            return Container("RoomDesigns").Elements().First(d => (string)d.Attribute("RoomDesignId") == (string)room.Attribute("RoomDesignId"));
        }

        static int Capacity(int shipId, string roomType)
        {
            return Container("Rooms").Elements("Room").Where(r => (int?)r.Attribute("ShipId") == shipId && (string)r.Attribute("RoomStatus") != "Inventory")
                .Select(RoomDesignOf).Where(d => (string)d.Attribute("RoomType") == roomType).Sum(d => (int)d.Attribute("Capacity"));
        }

        static XElement ResourceItem(int shipId, string itemType)
        {
            return Give(shipId, (int)Container("ItemDesigns").Elements().First(d => (string)d.Attribute("ItemType") == itemType).Attribute("ItemDesignId"), 0);
        }
    }
}
