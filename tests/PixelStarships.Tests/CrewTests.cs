/*
 * Tests crew handling on the main scene: selecting by tap, moving between rooms and the inventory,
 * storing, firing, donating at the council, sorting, levelling and the profile, gym and purchase
 * menus. Helpers look crew up by name and rooms by type and index, turn a room into a screen point
 * and act out a drag by calling the crew's EventTrigger and setting the mouse through StandIn,
 * then releasing and waiting for UI.mouseObject to clear. Server rows come back as XElements from
 * OnServer, so each test checks the client view and the stored row. Tests start either from
 * StartToMainScene or from StartWith with extra crew built by NewCrew.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PixelStarships.Tests
{
    public class CrewTests : GameTest
    {
        public CrewTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Takes the first crew with that name and throws if none is on the ship.
        /// </summary>
        static CharacterEntity Crew(string name) => PlayerShip.characterEntities.First(c => c.Character.CharacterName == name);
        /// <summary>
        /// The index counts only rooms of the given type, so Room(RoomType.Bedroom, 1) is the
        /// second bedroom; ElementAt throws if there are fewer.
        /// </summary>
        static RoomEntity Room(RoomType type, int index = 0) => PlayerShip.roomEntities.Where(r => r.room.RoomType == type).ElementAt(index);
        /// <summary>
        /// Names are read in the inventory list's child order, so sort results can be compared
        /// directly.
        /// </summary>
        static string[] Inventory => UI.inventoryCharacterList.transform.Cast<Transform>().Select(t => t.GetComponent<CharacterEntity>().Character.CharacterName).ToArray();

        static XElement ServerCrew(CharacterEntity crew) => OnServer("Characters", "CharacterId", crew.Character.CharacterId);
        /// <summary>
        /// The gas item's Quantity attribute is cast to int, which throws if the server row has no
        /// such attribute.
        /// </summary>
        static int ServerGas => (int)OnServer("Items", "ItemId", PlayerShip.ship.GasItem.ItemId).Attribute("Quantity");

        static Vector3 ScreenPoint(RoomEntity room)
        {
            // Adds the room's position, the centre of its rect and the zoom canvas position to get
            // the point that a drop on this room is released at.
            return room.transform.position + (Vector3)room.GetComponent<RectTransform>().rect.center + TempSingleton<MainSceneController>.Instance.zoomCanvas[0].transform.position;
        }

        /// <summary>
        /// A point far from every room; dropping crew there leads to the fire prompt.
        /// </summary>
        static readonly Vector3 OffShip = new Vector3(-5000f, -5000f, 0f);

        static void DragCrew(CharacterEntity crew, Vector3 to)
        {
            // The tap picks the crew up first, attaching it to the mouse as in the selection test,
            // before the drag begins.
            Tap(crew.container);
            StandIn.SetMouse(crew.transform.position, true);
            crew.container.GetComponent<EventTrigger>().OnBeginDrag(new PointerEventData { position = crew.transform.position });
            Release(to);
        }

        static void DragFromInventory(CharacterEntity crew, Vector3 to)
        {
            // Opens the inventory so the stored crew can be dragged from it.
            Click(UI.characterInventoryIcon);
            EventTrigger trigger = crew.container.GetComponent<EventTrigger>();
            PointerEventData data = new PointerEventData { position = crew.transform.position };
            StandIn.SetMouse(crew.transform.position, true);
            trigger.OnBeginDrag(data);
            // Unlike DragCrew, this also moves the mouse 100 units up and calls OnDrag before
            // releasing.
            StandIn.SetMouse(crew.transform.position + new Vector3(0f, 100f, 0f), true);
            trigger.OnDrag(data);
            Release(to);
        }

        static void Release(Vector3 to)
        {
            StandIn.SetMouse(to, true);
            // One tick with the button held at the target, then a release, lets the drop be
            // handled there; the wait ends when nothing is attached to the mouse.
            StandIn.Tick();
            StandIn.SetMouse(to, false);
            RunUntil(() => UI.mouseObject == null);
        }

        static void LevelUp(CharacterEntity crew)
        {
            Tap(crew.container);
            Click(Menu.characterProfileButton);
            // The level up button's click handler is invoked directly on the open character menu.
            UI.menuPanel.GetComponentInChildren<CharacterMenuPanel>().levelUpButton.onClick.Invoke();
        }

        [Fact]
        public void TappingACrewSelectsItAndASecondTapPutsItBack()
        {
            StartToMainScene();
            CharacterEntity ava = Crew("Ava");

            Tap(ava.container);
            Assert.True(UI.selectionMenu.activeSelf && Menu.characterMenuPanel.activeSelf);
            // Ava is not at top level, so the menu offers Level Up, and she is outside the gym, so
            // there is no Train button.
            Assert.Equal("Level Up", Menu.characterProfileText.text);
            Assert.False(Menu.characterTrainButton.activeSelf);
            // While selected, the crew hangs under the mouse attachment and shows its bubble.
            Assert.Same(UI.mouseAttachment.transform, ava.transform.parent);
            Assert.True(ava.bubble.activeSelf);

            // A second tap puts her back on the character layer in the command room she came from.
            Tap(ava.container);
            Assert.False(UI.selectionMenu.activeSelf);
            Assert.Same(PlayerShip.characterLayer.transform, ava.transform.parent);
            Assert.Same(Room(RoomType.Command), ava.CurrentRoom);
        }

        [Fact]
        public void SelectionMenuOffersProfileAtTopLevelAndTrainOrRushInTheGym()
        {
            // Formatted as the server writes dates, so Ron's training ends 1000 seconds from now.
            string end = DateTime.UtcNow.AddSeconds(1000).ToString("yyyy-MM-ddTHH:mm:ss");
            StartWith(NewCrew("Max", 1, 40, 3), NewCrew("Tia", 2, 1, 9), NewCrew("Ron", 2, 1, 9, new XAttribute("TrainingDesignId", 2), new XAttribute("TrainingEndDate", end)));

            Tap(Crew("Max").container);
            Assert.Equal("Profile", Menu.characterProfileText.text);
            Tap(Crew("Max").container);

            Tap(Crew("Tia").container);
            Assert.True(Menu.characterTrainButton.activeSelf);
            Assert.False(Menu.characterRushButton.activeSelf);
            Tap(Crew("Tia").container);

            Tap(Crew("Ron").container);
            Assert.True(Menu.characterRushButton.activeSelf);
            Assert.False(Menu.characterTrainButton.activeSelf || Menu.characterRemoveButton.activeSelf);
            // A training still running shows Rush, priced at 4 here, and hides both Train and
            // Remove.
            Assert.Equal("4", Menu.characterRushText.text);
            Tap(Crew("Ron").container);

            // Moving the end date into the past on the client makes the next tap open the training
            // results instead of the menu.
            Crew("Ron").Character.TrainingEndDate = DateTime.UtcNow.AddSeconds(-1);
            Tap(Crew("Ron").container);
            TrainingResultsMenuPanel results = UI.menuPanel.GetComponentInChildren<TrainingResultsMenuPanel>();
            Assert.Equal("Ron", results.nameText.text);
            Assert.Equal("Weights", results.trainingText.text);
            Click(results.mainBackground);
            Assert.False(MainSceneController.subMenuOpened);
        }

        [Fact]
        public void DraggingCrewOntoARoomWithSpaceMovesItThere()
        {
            StartToMainScene();
            CharacterEntity ava = Crew("Ava");
            RoomEntity bedroom = Room(RoomType.Bedroom, 1);

            DragCrew(ava, ScreenPoint(bedroom));
            // Waits until the server records the new room, then checks the client moved her out of
            // the command room and re-enabled her drag trigger.
            RunUntil(() => (int)ServerCrew(ava).Attribute("RoomId") == bedroom.room.RoomId);
            Assert.Same(bedroom, ava.CurrentRoom);
            Assert.Equal(new[] { ava }, bedroom.friendlyCharactersInRoom);
            Assert.Empty(Room(RoomType.Command).friendlyCharactersInRoom);
            Assert.Same(PlayerShip.characterLayer.transform, ava.transform.parent);
            Assert.True(ava.container.GetComponent<EventTrigger>().enabled);
            Assert.Null(Popup);
        }

        [Fact]
        public void RoomCapacityAndLivingSpaceLimitWhereCrewCanGo()
        {
            StartWith(NewCrew("Max", 1, 1, 3), NewCrew("Tia", 2, 1, 3));
            CharacterEntity ava = Crew("Ava"), cyra = Crew("Cyra");
            RoomEntity full = Room(RoomType.Bedroom, 1), gym = Room(RoomType.Training);

            DragCrew(ava, ScreenPoint(full));
            // The second bedroom already holds two crew, so the drop is refused and Ava stays in
            // the command room.
            Assert.Equal("You can only put 2 characters in this room!", Popup);
            Assert.Same(Room(RoomType.Command), ava.CurrentRoom);
            UI.HidePopupPanel();

            DragFromInventory(cyra, ScreenPoint(gym));
            Assert.StartsWith("You don't have enough living space", Popup);
            // Cyra stays in the inventory and her server RoomId stays 0.
            Assert.Same(UI.inventoryCharacterList.transform, cyra.transform.parent);
            Assert.Equal(0, (int)ServerCrew(cyra).Attribute("RoomId"));
            UI.HidePopupPanel();

            // The server refuses a move that the client allowed: its message shows.
            SetOnServer("Rooms", "RoomId", gym.room.RoomId, "RoomStatus", "Inventory");
            DragCrew(ava, ScreenPoint(gym));
            RunUntil(() => Popup == "Room not found");
        }

        [Fact]
        public void StoringCrewSendsItToTheInventory()
        {
            StartToMainScene();
            CharacterEntity bram = Crew("Bram");
            RoomEntity bedroom = bram.CurrentRoom;

            Tap(bram.container);
            Click(Menu.characterRemoveButton);
            // Storing sets the server RoomId to 0 and parents Bram under the inventory list next
            // to Cyra.
            RunUntil(() => bram.transform.parent == UI.inventoryCharacterList.transform);
            Assert.Equal(0, (int)ServerCrew(bram).Attribute("RoomId"));
            Assert.Empty(bedroom.friendlyCharactersInRoom);
            Assert.Equal(new[] { "Bram", "Cyra" }, Inventory.OrderBy(n => n));
            // Only Ava is left on board, so the crew counter reads 1/4.
            Assert.Equal("1/4", UI.crewText.text);
            Assert.False(UI.loadingPanel.activeSelf);
        }

        [Fact]
        public void TheLastCrewOnBoardCannotBeStoredOrSentAway()
        {
            StartToMainScene();
            Tap(Crew("Bram").container);
            Click(Menu.characterRemoveButton);
            // Waits for both the store and the deselection, so the next tap selects Ava instead of
            // ending a selection.
            RunUntil(() => Crew("Bram").Character.RoomId == 0 && UI.selectedObject == null);
            CharacterEntity ava = Crew("Ava");
            string lastCrew = "You need to keep at least one crew on your ship to keep it safe and running!";

            Tap(ava.container);
            Click(Menu.characterRemoveButton);
            Assert.Equal(lastCrew, Popup);
            UI.HidePopupPanel();
            // Tapping again puts Ava down before she is dragged.
            Tap(ava.container);

            // A drop on the council is refused with the same message, and Ava's room is unchanged
            // on both sides.
            DragCrew(ava, ScreenPoint(Room(RoomType.Council)));
            Assert.Equal(lastCrew, Popup);
            Assert.Same(Room(RoomType.Command), ava.CurrentRoom);
            Assert.NotEqual(0, (int)ServerCrew(ava).Attribute("RoomId"));
        }

        [Fact]
        public void FiringRefundsMineralsOrStarbuxByRarity()
        {
            StartWith(NewCrew("Hero", 8, 1, 0), NewCrew("Admiral", 4, 1, 0));
            CharacterEntity cyra = Crew("Cyra");
            int id = cyra.Character.CharacterId;

            DragFromInventory(cyra, OffShip);
            Assert.Equal("Fire Crew", UI.optionPanel.titleText.text);
            Assert.Equal("Would you like to fire \"Cyra\" and get 100 Mineral back?", UI.optionPanel.messageText.text);
            Assert.False(UI.optionPanel.yesButton.interactable);
            Yes();
            RunUntil(() => OnServer("Characters", "CharacterId", id) == null);
            // Once the entity is destroyed, Unity's bool conversion on the object is false.
            Assert.False(cyra);
            Assert.DoesNotContain(PlayerShip.ship.Characters, c => c.CharacterId == id);
            // Firing Cyra refunds 100 minerals: 1000 + 100 = 1100.
            Assert.Equal(1100, (int)OnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId).Attribute("Quantity"));
            Assert.Equal("1100/2000", UI.mineralText.text);
            foreach (string name in new[] { "Hero", "Admiral" })
            {
                id = Crew(name).Character.CharacterId;
                // The fire prompt is opened directly, skipping the drag.
                UI.AskToFireCrew(Crew(name));
                Yes();
                RunUntil(() => OnServer("Characters", "CharacterId", id) == null);
            }
            // Minerals stay at 1100, so Hero and Admiral are refunded in Starbux: 500 becomes 625,
            // 125 for both.
            Assert.Equal(1100, PlayerShip.ship.TotalMinerals);
            Assert.Equal(625, ServerCredits);
            Assert.Equal("625", UI.starbuxText.text);
        }

        [Fact]
        public void DonatingCrewAtTheCouncilSendsItOnAnExpedition()
        {
            StartToMainScene();
            CharacterEntity bram = Crew("Bram");
            RoomEntity bedroom = bram.CurrentRoom;

            DragCrew(bram, ScreenPoint(Room(RoomType.Council)));
            Assert.Equal("Expedition", UI.optionPanel.titleText.text);
            // Until the prompt is confirmed, Bram stays in his bedroom.
            Assert.Same(bedroom, bram.CurrentRoom);
            Yes();
            RunUntil(() => ServerCrew(bram).Attribute("DeploymentDate") != null);
            Assert.Equal(0, (int)ServerCrew(bram).Attribute("RoomId"));
            Assert.Same(UI.inventoryCharacterList.transform, bram.transform.parent);
            Assert.Empty(bedroom.friendlyCharactersInRoom);
            Assert.True(bram.Character.IsDonated);
            Assert.True(bram.donationTimerText.gameObject.activeSelf);
            // The donation timer starts at 24 hours; the pattern allows the seconds that pass
            // during the waits.
            Assert.Matches("^(24:00:00|23:59:[0-5][0-9])$", bram.donationTimerText.text);
        }

        [Fact]
        public void DonatedCrewCannotBeStoredOrDonatedAgain()
        {
            StartToMainScene();
            CharacterEntity bram = Crew("Bram"), cyra = Crew("Cyra");
            // Bram is marked as belonging to another ship with a deployment date on the client;
            // only the owner is written to the server.
            bram.Character.OwnerShipId = 999;
            bram.Character.DeploymentDate = DateTime.UtcNow;
            SetOnServer("Characters", "CharacterId", bram.Character.CharacterId, "OwnerShipId", 999);

            Tap(bram.container);
            Click(Menu.characterRemoveButton);
            Assert.Equal("You can't remove this crew as it belongs to another player.", Popup);
            UI.HidePopupPanel();
            Tap(bram.container);
            DragCrew(bram, ScreenPoint(Room(RoomType.Council)));
            Assert.Equal("You can't donate this Crew as it belongs to another player.", Popup);
            UI.HidePopupPanel();

            DragFromInventory(cyra, ScreenPoint(Room(RoomType.Council)));
            Yes();
            RunUntil(() => ServerCrew(cyra).Attribute("DeploymentDate") != null);
            // A second drag of the already donated Cyra does nothing: the inventory stays open,
            // nothing is selected and no prompt appears.
            DragFromInventory(cyra, ScreenPoint(Room(RoomType.Council)));
            Assert.True(UI.inventoryPanel.activeSelf);
            Assert.Null(UI.selectedObject);
            Assert.False(UI.optionPanel.gameObject.activeSelf);
        }

        [Fact]
        public void TappingSortOrdersTheInventoryAndWraps()
        {
            StartWith(NewCrew("Max", 1, 5, 0), NewCrew("Zed", 4, 2, 0));
            // The starting order under the LVL label is Cyra, Zed, Max.
            Assert.Equal(new[] { "Cyra", "Zed", "Max" }, Inventory);

            Click(UI.characterSortText.gameObject);
            Assert.Equal("HP", UI.characterSortText.text);
            Assert.Equal(new[] { "Cyra", "Max", "Zed" }, Inventory);
            // Under HP sorting, each crew's label shows its HP instead of its level.
            Assert.Equal("HP 22", Crew("Zed").levelText.text);

            for (int i = 0; i < 9; i++)
            {
                Click(UI.characterSortText.gameObject);
            }
            // Ten clicks in all bring the label back to LVL and the first order.
            Assert.Equal("LVL", UI.characterSortText.text);
            Assert.Equal(new[] { "Cyra", "Zed", "Max" }, Inventory);
        }

        [Fact]
        public void LevelingUpFromTheProfileSpendsGasOnTheServer()
        {
            StartToMainScene();
            CharacterEntity ava = Crew("Ava");

            LevelUp(ava);
            RunUntil(() => UI.menuPanel.GetComponentInChildren<CharacterMenuPanel>() == null);
            Assert.Equal(2, ava.Character.Level);
            Assert.Equal(2, (int)ServerCrew(ava).Attribute("Level"));
            // Going from level 1 to 2 costs 100 gas: 1000 - 100 = 900.
            Assert.Equal(900, ServerGas);
            Assert.Equal("900/2000", UI.gasText.text);
            Assert.False(MainSceneController.subMenuOpened);
        }

        [Fact]
        public void GasCostFollowsTheTableAndTheResearchDiscount()
        {
            // Adds Zed and a completed research row for design 1, which lowers the gas cost.
            StartWith(NewCrew("Zed", 4, 1, 3), new XElement("Research", new XAttribute("ResearchId", 0), new XAttribute("UserId", 0), new XAttribute("ResearchDesignId", 1), new XAttribute("ResearchState", "Completed")));
            CharacterEntity ava = Crew("Ava");
            // Each pair is a crew to level and the gas expected afterwards: Ava to 2 costs 90, 10
            // less than the 100 without the research, then Zed 270 and Ava to 3 another 270.
            foreach (var step in new[] { (ava, 910), (Crew("Zed"), 640), (ava, 370) })
            {
                LevelUp(step.Item1);
                // Waits for both the server row and the client total, so the next level up prices
                // from the same amount.
                RunUntil(() => ServerGas == step.Item2 && PlayerShip.ship.TotalGas == step.Item2);
            }
            Assert.Equal(3, ava.Character.Level);

            LevelUp(ava);
            Assert.Equal("Not enough resources", UI.optionPanel.titleText.text);
            // Ava's next level costs 540 gas but 370 remain, so the missing 170 are offered for 2
            // Starbux.
            Assert.Equal("Acquire 170 Gas using 2 Starbux?", UI.optionPanel.messageText.text);
            Yes();
            RunUntil(() => (int)ServerCrew(ava).Attribute("Level") == 4);
            Assert.Equal(0, ServerGas);
            // All 370 gas plus the 170 bought are spent, and 2 of the 500 Starbux, leaving 498.
            Assert.Equal(498, ServerCredits);
        }

        [Fact]
        public void ProfileAndGymMenusOpenWithTheSelectedCrew()
        {
            StartWith(NewCrew("Tia", 2, 1, 9));
            Tap(Crew("Bram").container);
            Click(Menu.characterProfileButton);
            CharacterMenuPanel profile = UI.menuPanel.GetComponentInChildren<CharacterMenuPanel>();
            Assert.Equal("Bram", profile.nameText.text);
            Assert.Equal("Level 1", profile.levelText.text);
            // Opening the profile puts Bram back on the character layer instead of leaving him
            // under the mouse.
            Assert.Same(PlayerShip.characterLayer.transform, Crew("Bram").transform.parent);
            Click(profile.mainBackground);
            // One tick after closing the profile lets it go before Tia is tapped.
            StandIn.Tick();

            Tap(Crew("Tia").container);
            Click(Menu.characterTrainButton);
            GymMenuPanel gym = UI.menuPanel.GetComponentInChildren<GymMenuPanel>();
            Assert.Equal("Tia", gym.nameText.text);
            Assert.True(MainSceneController.subMenuOpened);
            Assert.Same(PlayerShip.characterLayer.transform, Crew("Tia").transform.parent);
            Click(gym.mainBackground);
            Assert.False(MainSceneController.subMenuOpened);
        }

        [Fact]
        public void PurchasedCrewIsShownThenDisplayedInItsOwnScene()
        {
            StartToMainScene();
            // A character built only on the client; its id, name and design are what the panel and
            // the display scene receive.
            Character bought = new Character { CharacterId = 77, CharacterName = "Nova", CharacterDesignId = 4 };

            UI.ShowPurchasedCrew(bought);
            CrewPurchasePanel panel = UI.menuPanel.GetComponentInChildren<CrewPurchasePanel>();
            Assert.Equal("Nova", panel.nameText.text);
            panel.showButton.onClick.Invoke();
            RunUntil(() => Scene == "CrewDisplayScene");
            // The display scene is handed the same Character object that was passed in.
            Assert.Same(bought, CrewDisplaySceneController.purchasedCharacter);
        }
    }
}
