using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class CraftingTests : GameTest
    {
        /// <summary>
        /// The server fixture goes to the base constructor; the class keeps no fields, so every
        /// helper reads the current scene afresh on each call.
        /// </summary>
        public CraftingTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Takes the first room of the given type and throws if the ship has none, because First is
        /// used without a default.
        /// </summary>
        static RoomEntity Factory(RoomType type) => PlayerShip.roomEntities.First(r => r.room.RoomType == type);

        static AmmoCraftingMenuPanel Open(RoomType type)
        {
            // Tapping the room selects it; only then can the room menu panel be opened and its
            // crafting panel returned.
            Tap(Factory(type).gameObject);
            return Open<AmmoCraftingMenuPanel>(Menu.roomMenuPanel);
        }

        static Room Missiles => Factory(RoomType.Missile).room;

        /// <summary>
        /// A null column from the server becomes the empty string, so it compares equal to the
        /// client's empty queue after a cancel, rush or finished build.
        /// </summary>
        static string ServerQueue => OnServer("Rooms", "RoomId", Missiles.RoomId, "ManufactureItemDesignIds") ?? string.Empty;

        /// <summary>
        /// Finds the item on the client ship by design id to get its ItemId, then reads that row's
        /// Quantity from the server; ServerQuantity(1) is checked alongside the mineral counter.
        /// </summary>
        static string ServerQuantity(int itemDesignId) => OnServer("Items", "ItemId", PlayerShip.ship.GetItemByItemDesignId(itemDesignId).ItemId, "Quantity");

        /// <summary>
        /// Taps the chosen selection button count times; taps past a limit are refused, so Build(0,
        /// 6) still leaves only five entries queued.
        /// </summary>
        static AmmoCraftingMenuPanel Build(int index, int count)
        {
            AmmoCraftingMenuPanel panel = Open(RoomType.Missile);
            for (int i = 0; i < count; i++)
            {
                Tap(panel.ammoCraftingMenuSelectionButtons[index]);
            }
            // The client's queue is read after all taps, so a single wait covers every send;
            // Build(0, 2) waits for "20,20" on the server.
            string queue = Missiles.ManufactureItemDesignIds;
            RunUntil(() => ServerQueue == queue);
            return panel;
        }

        static void MoveStartBack(int seconds)
        {
            Missiles.ManufactureStartDate = Missiles.ManufactureStartDate.AddSeconds(-seconds);
            SetOnServer("Rooms", "RoomId", Missiles.RoomId, "ManufactureStartDate", Missiles.ManufactureStartDateString);
        }

        static void Hold(GameObject target, Func<bool> done)
        {
            // The same PointerEventData goes to the down and up calls, so the release matches the
            // press that started the hold.
            PointerEventData data = new PointerEventData { pointerPress = target };
            target.GetComponent<EventTrigger>().OnPointerDown(data);
            // The pointer stays down, letting the held button repeat, until the condition holds or
            // the limit of 300 runs out.
            RunUntil(done, 300);
            target.GetComponent<EventTrigger>().OnPointerUp(data);
        }

        static Sprite Icon(string key) => SingletonManager<SpriteManager>.Instance.GetSpriteByKey(key);

        [Fact]
        public void TheFactoryMenuListsWhatTheRoomBuildsWithItsLimitsAndPagesToTheOtherFactory()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Open(RoomType.Missile);

            Assert.Equal("MSL", panel.titleText.text);
            Assert.Equal(new[] { "Missile I", "Missile II" }, panel.ammoCraftingMenuSelectionNameTexts.Take(2).Select(t => t.text));
            Assert.Equal(new[] { "50", "120" }, panel.ammoCraftingMenuSelectionCostTexts.Take(2).Select(t => t.text));
            Assert.Equal(new[] { "2", "0" }, panel.ammoCraftingMenuSelectionStoredTexts.Take(2).Select(t => t.text));
            Assert.Same(Icon("iconMineral").unitySprite, panel.ammoCraftingMenuSelectionCostIcons[0].GetComponent<Image>().sprite);
            Assert.Equal(2, panel.ammoCraftingMenuSelectionButtons.Count(b => b.activeSelf));
            // Storage counts stored plus queued items: here 2 stored and 0 queued, while after two
            // builds it reads 4/10.
            Assert.Equal("Queue limit: 0/5, Storage limit: 2/10", panel.ammoCraftingMenuBuildInfoText.text);
            Assert.True(panel.ammoCraftingMenuPageRightButton.activeSelf);
            // With nothing queued there is nothing to rush, so the rush button is hidden.
            Assert.False(panel.ammoCraftingMenuRushButton.activeSelf);
            Assert.True(panel.ammoCraftingMenuMainPanel.activeSelf);

            // Paging right switches to the other factory, which shows its own title, fuel cost
            // icon and smaller limits.
            Tap(panel.ammoCraftingMenuPageRightButton);
            Assert.Equal("HGR", panel.titleText.text);
            Assert.Equal("Fighter", panel.ammoCraftingMenuSelectionNameTexts[0].text);
            Assert.Same(Icon("iconFuel").unitySprite, panel.ammoCraftingMenuSelectionCostIcons[0].GetComponent<Image>().sprite);
            Assert.Equal("100", panel.ammoCraftingMenuSelectionCostTexts[0].text);
            Assert.Equal("Queue limit: 0/2, Storage limit: 0/4", panel.ammoCraftingMenuBuildInfoText.text);

            Tap(panel.ammoCraftingMenuPageLeftButton);
            Assert.Equal("MSL", panel.titleText.text);
        }

        [Fact]
        public void BuildingQueuesTheItemPaysForItAndSendsTheQueueHoldingRepeats()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(0, 2);

            Assert.Equal("900/2000", UI.mineralText.text);
            Assert.Equal("900", ServerQuantity(1));
            Assert.True(panel.ammoCraftingMenuBuildItems[0].activeSelf);
            // Both builds of one design share a single queue slot with a count of 2, so the second
            // slot stays hidden.
            Assert.Equal("2", panel.ammoCraftingMenuBuildItems[0].GetComponent<AmmoCraftingQueue>().countText.text);
            Assert.False(panel.ammoCraftingMenuBuildItems[1].activeSelf);
            Assert.True(panel.ammoCraftingMenuRushButton.activeSelf);
            Assert.Equal("1", panel.ammoCraftingMenuRushCostText.text);
            // Two 60-second builds leave two minutes; the pattern accepts 00:02:00 down to
            // 00:01:50 because the clock runs during the waits.
            Assert.Matches("^00:0(2:00|1:5[0-9])$", panel.ammoCraftingMenuRushTimeText.text);
            Assert.Equal("Queue limit: 2/5, Storage limit: 4/10", panel.ammoCraftingMenuBuildInfoText.text);

            Tap(panel.ammoCraftingMenuSelectionButtons[1]);
            // The tap queues one Missile II and the hold repeats until two are queued: 900 - 2 ×
            // 120 = 660 minerals.
            Hold(panel.ammoCraftingMenuSelectionButtons[1], () => Missiles.GetManufactureItemCount(21) == 2);
            RunUntil(() => ServerQueue == "20,20,21,21");
            Assert.Equal(2, Missiles.GetManufactureItemCount(21));
            Assert.Equal("660", ServerQuantity(1));
            Assert.Equal("2", panel.ammoCraftingMenuBuildItems[1].GetComponent<AmmoCraftingQueue>().countText.text);

            // An order in the other factory, then one here before the first is sent: both reach the server.
            Tap(panel.ammoCraftingMenuPageRightButton);
            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            Tap(panel.ammoCraftingMenuPageRightButton);
            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            RunUntil(() => ServerQueue == "20,20,20,21,21", 300);
        }

        [Fact]
        public void WithoutEnoughMineralsTheMissingOnesAreBoughtForStarbuxAndTheBuildQueued()
        {
            StartToMainScene();
            SetMinerals(30);
            AmmoCraftingMenuPanel panel = Open(RoomType.Missile);

            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            Assert.Equal("Not enough resources", UI.optionPanel.titleText.text);
            Assert.Equal("Acquire 20 Minerals using 1 Starbux?", UI.optionPanel.messageText.text);
            Yes();
            RunUntil(() => ServerQueue == "20");

            // One Starbux pays for the 20 missing minerals, leaving 499, and all 30 owned plus the
            // 20 bought are spent, so minerals read 0.
            Assert.Equal(499, ServerCredits);
            Assert.Equal("0", ServerQuantity(1));
            Assert.Equal("0/2000", UI.mineralText.text);
            Assert.Equal("499", UI.starbuxText.text);
        }

        [Fact]
        public void BuildsPastTheQueueOrStorageLimitAreRefused()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(0, 6);
            // The sixth tap hits the queue limit of 5: 1000 - 5 × 50 = 750 minerals, and storage
            // reads 2 stored + 5 queued = 7/10.
            Assert.Equal("20,20,20,20,20", ServerQueue);
            Assert.Equal("750", ServerQuantity(1));
            Assert.Equal("Queue limit: 5/5, Storage limit: 7/10", panel.ammoCraftingMenuBuildInfoText.text);

            // Raising the stored quantity on the client alone fills the craft factory's storage to
            // 4/4, so its build is refused, nothing is queued and gas stays at 1000.
            PlayerShip.ship.GetItemByItemDesignId(30).Quantity = 2;
            Tap(panel.ammoCraftingMenuPageRightButton);
            Assert.Equal("Queue limit: 0/2, Storage limit: 4/4", panel.ammoCraftingMenuBuildInfoText.text);
            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            Assert.Equal(string.Empty, Factory(RoomType.Craft).room.ManufactureItemDesignIds);
            Assert.Equal("1000/2000", UI.gasText.text);
        }

        [Fact]
        public void CancellingRemovesOneOfThatItemWithARefundAndHoldingRemovesTheRest()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(0, 3);
            GameObject slot = panel.ammoCraftingMenuBuildItems[0];

            // Tapping a queue slot cancels one of its items and refunds 50: three queued cost 150,
            // so minerals go from 850 to 900.
            Tap(slot);
            Assert.Equal("2", slot.GetComponent<AmmoCraftingQueue>().countText.text);
            Assert.Equal("900/2000", UI.mineralText.text);
            RunUntil(() => ServerQueue == "20,20");
            Assert.Equal("900", ServerQuantity(1));

            // Holding repeats the cancel until the queue is empty, refunding all of the cost so
            // minerals return to 1000.
            Hold(slot, () => Missiles.ManufactureItemDesignIds == string.Empty);
            RunUntil(() => ServerQueue == string.Empty);
            Assert.Equal("1000", ServerQuantity(1));
            Assert.False(slot.activeSelf);
            Assert.False(panel.ammoCraftingMenuRushButton.activeSelf);

            for (int i = 0; i < 3; i++)
            {
                Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            }
            Tap(slot);
            // The hold stops once the condition holds, so one of the three builds stays queued.
            Hold(slot, () => Missiles.GetManufactureItemCount(20) == 1);
            RunUntil(() => ServerQueue == "20");
        }

        [Fact]
        public void RushingFinishesTheQueueForStarbuxOrAsksForMoreStarbux()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(0, 2);

            // Rushing moves both queued builds into storage at once: 2 + 2 = 4 stored, and one
            // Starbux is spent.
            Tap(panel.ammoCraftingMenuRushButton);
            Assert.Equal("4", panel.ammoCraftingMenuSelectionStoredTexts[0].text);
            Assert.False(panel.ammoCraftingMenuRushButton.activeSelf);
            RunUntil(() => ServerQueue == string.Empty);
            Assert.Equal("4", ServerQuantity(20));
            Assert.Equal(499, ServerCredits);

            SetStarbux(0);
            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            // With no Starbux the rush is refused; the queued build stays and the server's stored
            // count is unchanged.
            Tap(panel.ammoCraftingMenuRushButton);
            Assert.Equal("Not enough Starbux", UI.optionPanel.titleText.text);
            Assert.Equal(1, Missiles.GetManufactureItemCount(20));
            Assert.Equal("4", ServerQuantity(20));
        }

        [Fact]
        public void AFinishedBuildRaisesTheStoredCount()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(0, 1);
            MoveStartBack(61);

            RunUntil(() => panel.ammoCraftingMenuSelectionStoredTexts[0].text == "3");
            Assert.Equal(string.Empty, Missiles.ManufactureItemDesignIds);
            Assert.False(panel.ammoCraftingMenuBuildItems[0].activeSelf);
        }

        [Fact]
        public void TheInfoPanelComparesTheItemWithItsTopLevelDesign()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Open(RoomType.Missile);

            Tap(panel.ammoCraftingMenuSelectionInfoIcons[0]);
            Assert.True(panel.ammoCraftingMenuInfoPanel.activeSelf);
            Assert.False(panel.ammoCraftingMenuMainPanel.activeSelf);
            Assert.Equal("Missile I", panel.ammoCraftingMenuInfoNameText.text);
            Assert.Equal("50", panel.ammoCraftingMenuInfoCostText.text);
            Assert.Equal("Space: 1", panel.ammoCraftingMenuInfoSpaceText.text);
            // Each value reads as this item's stat over the top-level design's, such as 2.00
            // system damage against 3.00.
            Assert.Equal("2.00/3.00", panel.ammoCraftingMenuInfoSystemDamageText.text);
            Assert.Equal("1.00/1.50", panel.ammoCraftingMenuInfoCrewDamageText.text);
            // Hull damage fills two thirds of its bar; the check allows a difference in the third
            // decimal.
            Assert.Equal(2f / 3f, panel.ammoCraftingMenuInfoHullDamageBar.GetComponent<Image>().fillAmount, 3);
            Assert.False(panel.ammoCraftingMenuInfoEMPBar.activeSelf);
            Assert.Equal("0/5", panel.ammoCraftingMenuInfoIncendiaryText.text);
            Assert.Equal("60/120", panel.ammoCraftingMenuInfoBuildTimeText.text);
            // A build time of 60 against 120 fills half the bar.
            Assert.Equal(0.5f, panel.ammoCraftingMenuInfoBuildTimeBar.GetComponent<Image>().fillAmount);

            Tap(panel.subBackground);
            Assert.True(panel.ammoCraftingMenuMainPanel.activeSelf);
            Assert.False(panel.ammoCraftingMenuInfoPanel.activeSelf);
        }

        [Fact]
        public void TheRushPriceFollowsTheTimeLeft()
        {
            StartToMainScene();
            AmmoCraftingMenuPanel panel = Build(1, 3);
            // Three queued Missile II cost 2 Starbux to rush.
            Assert.Equal("2", panel.ammoCraftingMenuRushCostText.text);

            MoveStartBack(90);
            // After 90 seconds the time left drops under five minutes and the price falls to 1.
            RunUntil(() => panel.ammoCraftingMenuRushCostText.text == "1");
            Assert.Matches("^00:04:[0-3][0-9]$", panel.ammoCraftingMenuRushTimeText.text);

            Tap(panel.ammoCraftingMenuPageRightButton);
            Tap(panel.ammoCraftingMenuSelectionButtons[0]);
            // The condition is never true, so this runs for the whole limit of 20, letting the
            // panel refresh.
            StandIn.RunUntil(() => false, 20);
            // After paging, the rush time follows the craft factory's new one-item queue and not
            // the missile queue.
            Assert.Matches("^00:0(5:00|4:5[0-9])$", panel.ammoCraftingMenuRushTimeText.text);
        }

        [Fact]
        public void OnlyItemsOfTheRoomsRankLevelAndDoneResearchAreListed()
        {
            StartToMainScene();
            ItemManager items = SingletonManager<ItemManager>.Instance;
            AmmoCraftingMenuPanel panel = Open(RoomType.Missile);
            Assert.Equal(2, panel.ammoCraftingMenuSelectionButtons.Count(b => b.activeSelf));

            SingletonManager<ResearchManager>.Instance.GetResearch(2).ResearchState = ResearchState.Researching;
            // The research and design values are changed directly, so the menu is refreshed by
            // hand before each check.
            panel.UpdateAmmoCraftingMenu();
            Assert.Equal(new[] { true, false }, panel.ammoCraftingMenuSelectionButtons.Take(2).Select(b => b.activeSelf));

            items.GetItemDesignByID(20).MinRoomLevel = 2;
            panel.UpdateAmmoCraftingMenu();
            // Raising the design's minimum room level above the room's level hides Missile I.
            Assert.False(panel.ammoCraftingMenuSelectionButtons[0].activeSelf);

            items.GetItemDesignByID(20).MinRoomLevel = 1;
            items.GetItemDesignByID(20).Rank = 2;
            panel.UpdateAmmoCraftingMenu();
            Assert.False(panel.ammoCraftingMenuSelectionButtons[0].activeSelf);
            // With nothing listed, storage reads 0/10, so only listed items count towards the
            // storage limit.
            Assert.Equal("Queue limit: 0/5, Storage limit: 0/10", panel.ammoCraftingMenuBuildInfoText.text);
        }
    }
}
