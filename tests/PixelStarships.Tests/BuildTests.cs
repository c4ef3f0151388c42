using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PixelStarships.Tests
{
    public class BuildTests : GameTest
    {
        public BuildTests(ServerFixture server) : base(server)
        {
            // The scene is registered with StandIn under its name before LoadScene asks for it by
            // that name.
            StandIn.RegisterScene("LoadingScene", () => { });
            SceneManager.LoadScene("LoadingScene");
            SingletonManager<UserManager>.Instance.userLogin = new UserLogin { UserId = 1, accessToken = "token" };
            // The Setting element is turned back into text so it passes through the same
            // PSObject.Deserialize path as any other server answer.
            SingletonManager<SystemManager>.Instance.settings = PSObject.Deserialize<Setting>(OnServer("Setting").ToString());
        }

        [Fact]
        public void LocalizationFollowsTheUserLanguageAndFallsBackToEnglish()
        {
            // The user's LanguageKey is set before the manager is read, and CurrentServerLanguage
            // is expected to report exactly that key.
            SingletonManager<UserManager>.Instance.user = new User { LanguageKey = "zh-Hans" };
            LocalizationManager localization = SingletonManager<LocalizationManager>.Instance;

            Assert.Equal("zh-Hans", localization.CurrentServerLanguage);
            Assert.Equal("音乐", localization.GetLocalizedText("Music"));
            // An unknown key comes back unchanged, not as an empty string or null.
            Assert.Equal("No such key", localization.GetLocalizedText("No such key"));

            localization.ChangeLanguage("zh-Hant");
            Assert.Equal("音樂", localization.GetLocalizedText("Music"));

            // Polish has no translation here, so the text falls back to English.
            localization.ChangeLanguage("pl");
            Assert.Equal("Music", localization.GetLocalizedText("Music"));
            // CheckIfLanguageSupported maps the converted Polish key to "en".
            Assert.Equal("en", localization.CheckIfLanguageSupported(localization.ConvertServerLanguageKeyToUnityLanguageKey("pl")));
            // This traces a display name through both conversions: "Swedish" becomes a server key,
            // and that key becomes the Unity key "sv".
            Assert.Equal("sv", localization.ConvertServerLanguageKeyToUnityLanguageKey(localization.ConvertLanguageStringToServerLanguageKey("Swedish")));

            // After StandIn.Reset the manager is expected to follow Application.systemLanguage,
            // here Traditional Chinese, and not the earlier user setting.
            StandIn.Reset();
            Application.systemLanguage = SystemLanguage.ChineseTraditional;
            Assert.Equal("音樂", SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Music"));
        }

        [Fact]
        public void LeaguesLoadFromTheCacheAndMatchTrophies()
        {
            // The server's leagues are wrapped in a ListLeagues2 root and written as the cache
            // file that LoadLeagues reads.
            Cache("Leagues.txt", new XElement("ListLeagues2", OnServer("Leagues")));
            bool? loaded = null;
            LeagueManager leagues = SingletonManager<LeagueManager>.Instance;
            // The callback's third argument is the success flag. A nullable bool lets RunUntil
            // tell "not called yet" (null) apart from failure (false).
            leagues.LoadLeagues((url, message, success, fail) => loaded = success);
            RunUntil(() => loaded != null);

            Assert.True(loaded);
            // The lookup picks the league whose range covers the count. 1500 falls in the league
            // starting at 1000, 0 falls in the lowest league starting at 0, and -1 matches none.
            Assert.Equal(1000, leagues.GetLeagueForTrophyCount(1500).MinTrophy);
            Assert.Equal(0, leagues.GetLeagueForTrophyCount(0).MinTrophy);
            Assert.Null(leagues.GetLeagueForTrophyCount(-1));
            // Loading also stores the league version in PlayerPrefs. The 0 is only the default
            // used if the key were absent.
            Assert.Equal(1f, PlayerPrefs.GetFloat("LeagueVersion", 0));
        }

        [Fact]
        public void ItemDesignsAndItemsLoadFromTheCacheAndAnswerLookups()
        {
            Cache("ItemDesigns.txt", new XElement("ListItemDesigns2", OnServer("ItemDesigns")));
            // The Starter ship's item elements are re-wrapped in ListItemsOfAShip/Items, the shape
            // LoadItems reads from the cache.
            Cache("Items.txt", new XElement("ListItemsOfAShip", new XElement("Items", OnServer("Starter").Element("Items").Elements())));
            ItemManager items = SingletonManager<ItemManager>.Instance;
            bool? designs = null;
            List<Item> list = null;
            items.LoadItemDesigns((url, message, success, fail) => designs = success);
            items.LoadItems((itemList, url, message, success, fail) => list = itemList);
            // Both loads are started before waiting, and the loop ends only when each callback has
            // reported.
            RunUntil(() => designs != null && list != null);

            Assert.Equal("Power Helmet II", items.GetItemDesignByID(11).ItemDesignName);
            Assert.Null(items.GetItemDesignByID(999));
            Assert.Equal(21, items.GetItemDesignByResearchDesignId(2).ItemDesignId);
            Assert.Equal(30, items.GetItemDesignByCraftDesignId(1).ItemDesignId);
            // Design 10 resolves to design 12 as its top-level design in the seeded data.
            Assert.Equal(12, items.GetTopLevelItemDesign(10).ItemDesignId);
            Assert.Equal(3, items.GetItemDesignsOfItemSubType(ItemSubType.EquipmentHead).Count);
            Assert.Equal("HP", items.GetEnhancementTypeShortString(items.GetItemDesignByID(10).EnhancementType));
            Assert.Equal("Fire Resistance", items.GetEnhancementTypeProperString(EnhancementType.FireResistance));
            // Quantities are compared in order, so the loaded list keeps the order of the Starter
            // items.
            Assert.Equal(new[] { 1000, 1000, 1, 2, 1, 0, 0 }, list.ConvertAll(i => i.Quantity));
            Assert.Equal("Mineral", list[0].ItemDesign.ItemDesignName);
        }

        [Fact]
        public void ServerErrorAnswersFailWithTheirMessage()
        {
            // A root that carries only an errorMessage attribute stands for a server error answer.
            Cache("Leagues.txt", new XElement("ListLeagues2", new XAttribute("errorMessage", "Leagues are closed")));
            string answer = null;
            bool? loaded = null;
            SingletonManager<LeagueManager>.Instance.LoadLeagues((url, message, success, fail) => { answer = message; loaded = success; });
            RunUntil(() => loaded != null);
            Assert.False(loaded);
            Assert.Equal("Leagues are closed", answer);

            // items starts as a non-null list, so the Null assertion below proves the callback
            // replaced it with null on error.
            List<Item> items = new List<Item>();
            string itemAnswer = null;
            // ReadItems is called directly with the response text and the element name to read, so
            // no cache file is involved.
            SingletonManager<ItemManager>.Instance.ReadItems("url", (list, url, message, success, fail) => { items = list; itemAnswer = message; }, "<ListItemsOfAShip errorMessage=\"Invalid access token\"/>", "Item");
            RunUntil(() => itemAnswer != null);
            Assert.Null(items);
            Assert.Equal("Invalid access token", itemAnswer);
        }

        [Fact]
        public void DeserializeMapsAttributeTypesAndEnums()
        {
            // The Unknown attribute has no matching member and must be ignored without throwing.
            Character character = PSObject.Deserialize<Character>("<Character CharacterId=\"7\" CharacterName=\"Ava\" Level=\"3\" TrainingEndDate=\"2026-01-02T03:04:05\" Unknown=\"x\"/>");
            Assert.Equal(7, character.CharacterId);
            Assert.Equal("Ava", character.CharacterName);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), character.TrainingEndDate);

            // The lowercase "character" still maps to SaleType.Character. 1.5 and 2 are parsed
            // into their double and float members.
            Setting setting = PSObject.Deserialize<Setting>("<Setting MinimumClientVersion=\"1.5\" SaleType=\"character\" ServerSettingVersion=\"2\"/>");
            Assert.Equal(1.5, setting.MinimumClientVersion);
            Assert.Equal(SaleType.Character, setting.SaleType);
            Assert.Equal(2f, setting.ServerSettingVersion);

            Alliance alliance = PSObject.Deserialize<Alliance>("<Alliance RequiresApproval=\"true\" AllianceName=\"Star Fleet\"/>");
            Assert.True(alliance.RequiresApproval);
            // DeserializeList returns one object per named child, even when a child has no
            // attributes.
            Assert.Equal(2, PSObject.DeserializeList<League>(new XElement("Leagues", new XElement("League"), new XElement("League")).ToString(), "League").Count);
        }

        [Fact]
        public void SharedManagerFormatsTimesNumbersAndCosts()
        {
            SharedManager shared = Singleton<SharedManager>.Instance;
            // Chat ages keep only the largest whole unit. 30 s is "now", 300 s is 5 minutes, 3 h 5
            // s shows "3h", and 172800 s is "2d".
            Assert.Equal("now", shared.ConvertTimeToChatDateString(30));
            Assert.Equal("5m", shared.ConvertTimeToChatDateString(300));
            Assert.Equal("3h", shared.ConvertTimeToChatDateString(3 * 3600 + 5));
            Assert.Equal("2d", shared.ConvertTimeToChatDateString(2 * 86400));
            // Suffix format shows the two largest units: 93600 s = 1 day + 7200 s gives "1d 2h",
            // and 250 s gives "4m 10s".
            Assert.Equal("1d 2h", shared.ConvertTimeToString(93600, TimeFormat.Suffix));
            Assert.Equal("4m 10s", shared.ConvertTimeToString(250, TimeFormat.Suffix));
            // NoSuffix format does not split out days: 93605 s = 26 h 0 m 5 s.
            Assert.Equal("26:00:05", shared.ConvertTimeToString(93605, TimeFormat.NoSuffix));
            Assert.Equal("1,234,567", shared.ConvertNumToString(1234567));
            // The speed-up cost is 0 for no time, 1 for one second, and 2 at 301 seconds.
            Assert.Equal(0, shared.GetSpeedUpCostWithConstructionTime(0));
            Assert.Equal(1, shared.GetSpeedUpCostWithConstructionTime(1));
            Assert.Equal(2, shared.GetSpeedUpCostWithConstructionTime(301));
            // A negative resource amount costs nothing, and 201 resources cost 3 Starbux.
            Assert.Equal(0, shared.GetStarbuxRequiredToPurchaseResources(-5));
            Assert.Equal(3, shared.GetStarbuxRequiredToPurchaseResources(201));
        }
    }
}
