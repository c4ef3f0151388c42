/*
 * Checks the startup path from the loading scene to the main scene, and what the client keeps
 * between starts, against the in-process GameServer. Tests edit the server's XML data under
 * GameServer.Sync, start the game through Example.Program and poll with RunUntil for a scene or
 * callback result. Several tests compare client models, scene objects and files under DataPath
 * with rows read back from the server.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using StandInServer;

namespace PixelStarships.Tests
{
    public class LoadingTests : GameTest
    {
        public LoadingTests(ServerFixture server) : base(server)
        {
        }

        static DownloadSceneController Loading => TempSingleton<DownloadSceneController>.Instance;

        /// <summary>
        /// Holds GameServer.Sync while editing the Setting element, so the edit cannot interleave
        /// with other code that locks that object around GameServer.Data. A null value makes
        /// SetAttributeValue remove the attribute.
        /// </summary>
        static void SetSetting(string attribute, object value)
        {
            lock (GameServer.Sync)
            {
                GameServer.Data.Element("Setting").SetAttributeValue(attribute, value);
            }
        }

        [Fact]
        public void StartReachesMainSceneWithThePlayersShipRoomsAndCrew()
        {
            StartToMainScene();

            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            // The server must record the logged-in player as the owner of the client's ship.
            Assert.Equal(Player.Id, (int)OnServer("Ships", "ShipId", ship.ShipId).Attribute("UserId"));
            Assert.Equal(11, ship.Rooms.Count);
            Assert.Equal(3, ship.Characters.Count);
            Assert.Equal(1000, ship.TotalMinerals);
            Assert.Equal("Bedroom", ship.Rooms[1].RoomDesign.RoomName);
            ShipEntity shipEntity = PlayerShip;
            RoomEntity bedroom = shipEntity.roomEntities.First(r => r.room.RoomDesignId == 3);
            CharacterEntity bram = shipEntity.characterEntities.First(c => c.Character.CharacterName == "Bram");
            Assert.Equal(11, shipEntity.roomEntities.Count);
            Assert.Equal(3, shipEntity.characterEntities.Count);
            Assert.Equal(new Vector2(50f, 25f), bedroom.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(new Vector2(50f, 0f), bedroom.GetComponent<RectTransform>().anchoredPosition);
            Assert.Same(bedroom, bram.CurrentRoom);
            Assert.Equal(new Vector3(62.5f, -12.5f, 0f), bram.transform.position - shipEntity.transform.position);
            Assert.Equal("1000/2000", UI.mineralText.text);
            Assert.Equal("500", UI.starbuxText.text);
            // The local file count under AssetFiles must equal the server's count of files in the
            // NewGame and MainScene categories. Files from other categories would break the match.
            Assert.Equal(OnServer("Files").Elements().Count(f => new[] { "NewGame", "MainScene" }.Contains((string)f.Attribute("FileDownloadCategory"))), Directory.GetFiles(Path.Combine(DataPath, "AssetFiles"), "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void SecondStartIsTheSamePlayerAndReusesTablesWhoseVersionDidNotChange()
        {
            StartToMainScene();
            int userId = Player.Id;
            string path = Path.Combine(DataPath, "AssetFiles", (string)OnServer("Files").Elements().First().Attribute("AwsFilename"));
            string other = Path.Combine(DataPath, "AssetFiles", (string)OnServer("Files").Elements().Last().Attribute("AwsFilename"));
            // Only the first file gets an old write time. After Restart it must carry a newer
            // time, while the untouched last file keeps its exact time.
            System.IO.File.SetLastWriteTimeUtc(path, new DateTime(2000, 1, 1));
            DateTime otherTime = System.IO.File.GetLastWriteTimeUtc(other);
            // A design renamed on the server stays unchanged on restart while ShipDesignVersion is
            // the same. The new name appears only after the setting is raised to 2.
            SetOnServer("ShipDesigns", "ShipDesignId", 1, "ShipDesignName", "Renamed");
            Restart();
            Assert.Equal(userId, Player.Id);
            Assert.NotEqual("Renamed", SingletonManager<ShipManager>.Instance.GetShipDesignById(1).ShipDesignName);
            Assert.True(System.IO.File.GetLastWriteTimeUtc(path) > new DateTime(2001, 1, 1));
            Assert.Equal(otherTime, System.IO.File.GetLastWriteTimeUtc(other));

            SetSetting("ShipDesignVersion", 2);
            Restart();
            Assert.Equal("Renamed", SingletonManager<ShipManager>.Instance.GetShipDesignById(1).ShipDesignName);
        }

        [Fact]
        public void UnreachableServerEndsOnTheOopsNoticeWhoseButtonReloads()
        {
            // FreePort gives a port that nothing listens on, so the connection fails and the Oops
            // notice shows. Clicking it and one Tick must yield a new DownloadSceneController in
            // LoadingScene with the notice hidden.
            Example.Program.StartGame("127.0.0.1:" + GameServer.FreePort(), DataPath);
            RunUntil(Example.Program.ErrorShown);
            DownloadSceneController first = Loading;
            Assert.Equal("Oops", first.notificationTitleText.text);

            Click(first.notificationPanel);
            StandIn.Tick();
            Assert.NotSame(first, Loading);
            Assert.Equal("LoadingScene", Scene);
            Assert.False(Loading.notificationPanel.activeSelf);
        }

        [Fact]
        public void OldClientIsSentToTheAppStore()
        {
            // Raising MinimumClientVersion to 2 makes this client too old. The notice's button
            // must open AppStoreLink and no other URL.
            SetSetting("MinimumClientVersion", 2);
            Example.Program.StartGame(Server, DataPath);
            RunUntil(Example.Program.ErrorShown);
            Assert.Equal("New Version", Loading.notificationTitleText.text);
            Click(Loading.notificationPanel);
            Assert.Equal(SingletonManager<Configuration>.Instance.AppStoreLink, StandIn.OpenedUrls.Single());
        }

        [Fact]
        public void ItemActionsChangeTheInventoryOnTheServer()
        {
            StartToMainScene();
            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            ItemManager items = SingletonManager<ItemManager>.Instance;
            Item crate = ship.GetItemByItemDesignId(40);
            Item missile = ship.GetItemByItemDesignId(20);
            Item helmet = ship.GetItemByItemDesignId(10);

            // Starting from a "pending" message lets the wait tell a callback that has not run yet
            // from one that reported success with null.
            ServerMessage useError = new ServerMessage("pending");
            items.UseItem(crate.ItemId, (list, error) => useError = error);
            RunUntil(() => useError == null || useError.Message != "pending");
            Assert.Null(useError);
            // Using the crate adds to the existing helmet stack, bringing it to 2 in one entry,
            // and removes the crate's server row.
            Assert.Equal(2, ship.GetItemByItemDesignId(10).Quantity);
            Assert.Single(ship.itemList, i => i.ItemDesignId == 10);
            Assert.Null(OnServer("Items", "ItemId", crate.ItemId));

            ServerMessage combineError = new ServerMessage("pending");
            items.CombineItem(missile.ItemId, 21, error => combineError = error);
            RunUntil(() => combineError == null || combineError.Message != "pending");
            Assert.Equal(1, ship.GetItemByItemDesignId(21).Quantity);
            Assert.Equal(1, (int)OnServer("Items", "ItemId", ship.GetItemByItemDesignId(21).ItemId).Attribute("Quantity"));

            // Deleting quantity 2, the whole stack, removes the helmet row. Using that item
            // afterwards must report "Item not found".
            items.DeleteItem(helmet.ItemId, 2);
            RunUntil(() => OnServer("Items", "ItemId", helmet.ItemId) == null);

            items.UseItem(helmet.ItemId, (list, error) => useError = error);
            RunUntil(() => useError != null);
            Assert.Equal("Item not found", useError.Message);
        }

        [Fact]
        public void LeaguesDownloadFromTheServerAndAreCached()
        {
            // The registered LoadingScene runs no setup, so login and the league download are
            // driven by hand in that order. done is reset to null between the two calls, so the
            // second wait cannot pass on the login's result.
            StandIn.RegisterScene("LoadingScene", () => { });
            SceneManager.LoadScene("LoadingScene");
            SingletonManager<Configuration>.Instance.Server = Server;
            bool? done = null;
            SingletonManager<UserManager>.Instance.DownloadUserLogin((url, message, success, fail) => done = success);
            RunUntil(() => done != null);
            done = null;
            SingletonManager<LeagueManager>.Instance.DownloadLeagues((url, message, success, fail) => done = success);
            RunUntil(() => done != null);

            Assert.True(done);
            Assert.Equal(3, SingletonManager<LeagueManager>.Instance.leagueList.Count);
            // The downloaded leagues are cached as XML in Data/Local/Leagues.txt.
            Assert.Contains("<Leagues>", System.IO.File.ReadAllText(Path.Combine(DataPath, "Data", "Local", "Leagues.txt")));
        }
    }
}
