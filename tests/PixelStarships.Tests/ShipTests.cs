/*
 * Covers room and ship interaction in the main scene: selecting rooms, the room menu, room and
 * ship upgrades, rushing with starbux, and the popup and option dialogs. Tests tap or click scene
 * objects, then wait with RunUntil for the server's rows to change before checking the client's
 * models and labels against them. Mineral and starbux figures follow from a start of 1000 minerals
 * and 500 starbux.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class ShipTests : GameTest
    {
        public ShipTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// First throws if the player's ship has no room of that design id.
        /// </summary>
        static RoomEntity Room(int roomDesignId) => PlayerShip.roomEntities.First(r => r.room.RoomDesignId == roomDesignId);

        static RoomMenuPanel OpenRoomMenu(RoomEntity room)
        {
            Tap(room.gameObject);
            return Open<RoomMenuPanel>(Menu.roomMenuPanel);
        }

        [Fact]
        public void TappingARoomSelectsItAndShowsTheRoomMenuASecondTapDeselects()
        {
            StartToMainScene();
            RoomEntity command = Room(1);

            Tap(command.gameObject);
            Assert.Same(command.gameObject, UI.selectedObject);
            Assert.True(UI.selectionMenu.activeSelf);
            Assert.True(Menu.roomMenuPanel.activeSelf);
            Assert.False(Menu.characterMenuPanel.activeSelf);
            Assert.True(UI.selectionHighlight.activeSelf);

            // A second tap deselects the room and leaves it under roomLayer at local zero.
            Tap(command.gameObject);
            Assert.Null(UI.selectedObject);
            Assert.False(UI.selectionMenu.activeSelf);
            Assert.Same(PlayerShip.roomLayer.transform, command.transform.parent);
            Assert.Equal(Vector3.zero, command.transform.localPosition);
        }

        [Fact]
        public void TheRoomProfileMenuShowsTheSelectedRoom()
        {
            StartToMainScene();
            RoomMenuPanel panel = OpenRoomMenu(Room(1));

            Assert.Equal("Command Center", panel.nameText.text);
            Assert.Equal("600 Minerals", panel.upgradeCostText.text);
            Assert.True(panel.upgradeButton.gameObject.activeSelf);
            // Opening the room menu clears the selection and raises subMenuOpened. Closing the
            // menu via the background lowers the flag.
            Assert.Null(UI.selectedObject);
            Assert.True(MainSceneController.subMenuOpened);

            Click(panel.mainBackground);
            Assert.False(MainSceneController.subMenuOpened);
        }

        [Fact]
        public void UpgradingARoomSpendsMineralsAndUpgradesItOnTheServerAndInTheScene()
        {
            StartToMainScene();
            RoomEntity bedroom = Room(3);
            OpenRoomMenu(bedroom).upgradeButton.onClick.Invoke();
            Assert.True(bedroom.smoke.activeSelf);
            // Waiting for Upgrading on the server row means the request has landed. The row then
            // holds design 4, named Bedroom Lv2, and 1000 minerals have dropped to 700.
            RunUntil(() => OnServer("Rooms", "RoomId", bedroom.room.RoomId, "RoomStatus") == "Upgrading");

            Assert.Equal("4", OnServer("Rooms", "RoomId", bedroom.room.RoomId, "RoomDesignId"));
            Assert.Equal("700", OnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId, "Quantity"));
            Assert.Equal(RoomStatus.Upgrading, bedroom.room.RoomStatus);
            Assert.Equal("Bedroom Lv2", bedroom.room.RoomDesign.RoomName);
            Assert.Equal("700/2000", UI.mineralText.text);
            Assert.Null(UI.menuPanel.GetComponentInChildren<RoomMenuPanel>());
            Assert.False(MainSceneController.subMenuOpened);
        }

        [Fact]
        public void AShipUpgradeShowsItsTimerAndARushForStarbuxReloadsWithTheNewShip()
        {
            StartToMainScene();
            int shipId = PlayerShip.ship.ShipId;
            // Buying design 2 for 800 minerals leaves 1000 - 800 = 200. The timer pattern accepts
            // 00:58 or 00:59, allowing for time elapsed since the purchase.
            UI.PurchaseShip(2, 3500, 800);
            RunUntil(() => OnServer("Ships", "ShipId", shipId, "UpgradeShipDesignId") == "2");
            StandIn.Tick();

            Assert.Equal("200", OnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId, "Quantity"));
            Assert.True(PlayerShip.shipUpgradeTimerText.activeSelf);
            Assert.Matches("^00:5[89]:", PlayerShip.shipUpgradeTimerText.GetComponent<Text>().text);
            Assert.Equal("200/2000", UI.mineralText.text);

            Click(PlayerShip.shipUpgradeTimerText);
            Assert.Equal("Rush Ship Upgrade", UI.optionPanel.titleText.text);
            Assert.Equal("Speed up ship upgrade for 12 Starbux?", UI.optionPanel.messageText.text);
            // The rush costs 12 starbux, so 500 - 12 = 488. The reload shows the Frigate, with
            // design 2 applied and no upgrade pending.
            UI.optionPanel.YesButtonClicked();
            RunUntil(() => Scene == "LoadingScene");
            Example.Program.RunLoading();
            Assert.Equal("MainScene", Scene);

            Assert.Equal(488, ServerCredits);
            Assert.Equal("2", OnServer("Ships", "ShipId", shipId, "ShipDesignId"));
            Assert.Equal("0", OnServer("Ships", "ShipId", shipId, "UpgradeShipDesignId"));
            Assert.Equal("Frigate", PlayerShip.ship.ShipDesign.ShipDesignName);
            Assert.False(PlayerShip.shipUpgradeTimerText.activeSelf);
        }

        [Fact]
        public void WhenTheUpgradeTimersEndTheSceneReloadsWithTheUpgradedShipAndRoom()
        {
            StartToMainScene();
            RoomEntity bedroom = Room(3);
            int roomId = bedroom.room.RoomId;
            // 2000 minerals pay for the bedroom upgrade and the 800-mineral ship, leaving 900.
            SetMinerals(2000);
            OpenRoomMenu(bedroom).UpgradeButtonClicked();
            UI.PurchaseShip(2, 3500, 800);
            // Waits until the client's UpgradeStartDate equals the server's, so the purchase has
            // been applied locally before the dates are moved.
            RunUntil(() => OnServer("Ships", "ShipId", PlayerShip.ship.ShipId, "UpgradeStartDate") is string date && PlayerShip.ship.UpgradeStartDate == DateTime.Parse(date));
            Assert.Equal("900", OnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId, "Quantity"));
            // Both server rows and the client's ship are backdated two hours. The expired timers
            // then reload the scene without further input.
            string past = DateTime.UtcNow.AddHours(-2).ToString("yyyy-MM-ddTHH:mm:ss");
            SetOnServer("Ships", "ShipId", PlayerShip.ship.ShipId, "UpgradeStartDate", past);
            SetOnServer("Rooms", "RoomId", roomId, "ConstructionStartDate", past);
            PlayerShip.ship.UpgradeStartDate = DateTime.Parse(past);

            RunUntil(() => Scene == "LoadingScene");
            Example.Program.RunLoading();
            Assert.Equal("MainScene", Scene);
            Assert.Equal("Frigate", PlayerShip.ship.ShipDesign.ShipDesignName);
            Assert.Equal(RoomStatus.Normal, PlayerShip.roomEntities.First(r => r.room.RoomId == roomId).room.RoomStatus);
            Assert.Equal("4", OnServer("Rooms", "RoomId", roomId, "RoomDesignId"));
        }

        [Fact]
        public void ThePopupPanelShowsItsMessageAndRunsItsCloseAction()
        {
            StartToMainScene();
            bool closed = false;
            // The close action passed here must run when the popup's button is clicked.
            UI.ShowPopupPanel("Title", "Message", false, () => closed = true, "alertWindow");

            Assert.True(UI.popupPanel.gameObject.activeSelf);
            Assert.Equal("Title", UI.popupPanel.title.text);
            Assert.Equal("Message", UI.popupPanel.message.text);
            Assert.NotNull(UI.popupPanel.icon.GetComponent<Image>().sprite);

            Click(UI.popupPanel.button);
            Assert.False(UI.popupPanel.gameObject.activeSelf);
            Assert.True(closed);
        }

        [Fact]
        public void TooFewMineralsAsksToConvertStarbuxFirst()
        {
            StartToMainScene();
            RoomEntity command = Room(1);
            // 100 minerals against a 600 cost leaves 500 missing, offered for 5 starbux. No spends
            // nothing and keeps the panel open. Yes costs 5 (500 - 5 = 495), and the upgrade uses
            // every mineral: 100 + 500 - 600 = 0.
            SetMinerals(100);
            RoomMenuPanel panel = OpenRoomMenu(command);
            panel.UpgradeButtonClicked();
            Assert.Equal("Not enough resources", UI.optionPanel.titleText.text);
            Assert.Equal("Acquire 500 Minerals using 5 Starbux?", UI.optionPanel.messageText.text);

            UI.optionPanel.NoButtonClicked();
            StandIn.Tick();
            Assert.Equal(500, ServerCredits);
            Assert.Equal("Normal", OnServer("Rooms", "RoomId", command.room.RoomId, "RoomStatus"));
            Assert.True(panel.gameObject.activeSelf);

            panel.UpgradeButtonClicked();
            UI.optionPanel.YesButtonClicked();
            RunUntil(() => OnServer("Rooms", "RoomId", command.room.RoomId, "RoomStatus") == "Upgrading");
            Assert.Equal(495, ServerCredits);
            Assert.Equal("0", OnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId, "Quantity"));
            Assert.Equal("495", UI.starbuxText.text);
            Assert.Equal("0/2000", UI.mineralText.text);
        }

        [Fact]
        public void RushingWithTooFewStarbuxShowsTheInsufficientStarbuxDialog()
        {
            StartToMainScene();
            int shipId = PlayerShip.ship.ShipId;
            UI.PurchaseShip(2, 3500, 800);
            RunUntil(() => OnServer("Ships", "ShipId", shipId, "UpgradeShipDesignId") == "2");
            // 5 starbux is below the 12 needed, so the dialog says so. Its Yes button buys
            // nothing, credits stay at 5 and the ship keeps design 1.
            SetStarbux(5);

            Click(PlayerShip.shipUpgradeTimerText);
            Assert.Equal("Not enough Starbux", UI.optionPanel.titleText.text);
            Assert.Equal("You need 12 Starbux but you only have 5.", UI.optionPanel.messageText.text);
            UI.optionPanel.YesButtonClicked();
            StandIn.Tick();
            Assert.Equal(5, ServerCredits);
            Assert.Equal("1", OnServer("Ships", "ShipId", shipId, "ShipDesignId"));
        }
    }
}
