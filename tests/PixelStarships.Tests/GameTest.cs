using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using StandInServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PixelStarships.Tests
{
    /// <summary>
    /// xUnit creates one instance per test class through IClassFixture and disposes it after the
    /// class's tests, which stops the server. The port is chosen once for the whole class.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly int Port = GameServer.FreePort();

        public void Dispose()
        {
            GameServer.Stop();
        }
    }

    public abstract class GameTest : IClassFixture<ServerFixture>, IDisposable
    {
        protected readonly string Server;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder from its
        /// own Guid.
        /// </summary>
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "PixelStarshipsTests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// StandIn is reset first so nothing carries over from the previous test. The Application
        /// values are then pointed at the new folder before any client starts.
        /// </summary>
        protected GameTest(ServerFixture server)
        {
            StandIn.Reset();
            GameServer.Start(server.Port);
            Server = "127.0.0.1:" + server.Port;
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
            Application.version = "1.0";
            Application.systemLanguage = SystemLanguage.English;
        }

        protected static MainSceneUIManager UI => TempSingleton<MainSceneUIManager>.Instance;
        protected static ShipEntity PlayerShip => TempSingleton<MainSceneController>.Instance.playerShipEntity;
        protected static SelectionMenu Menu => UI.selectionMenu.GetComponent<SelectionMenu>();
        protected static User Player => SingletonManager<UserManager>.Instance.user;
        protected static string Scene => SceneManager.GetActiveScene().name;
        protected static string Popup => UI.popupPanel.gameObject.activeSelf ? UI.popupPanel.message.text : null;
        protected static int ServerCredits => int.Parse(ServerUser(Player.Id, "Credits"));

        protected static string ServerUser(int userId, string attribute) => OnServer("Users", "Id", userId, attribute);

        /// <summary>
        /// Returns a deep copy, or null when no record matches. Every element in the container must
        /// carry idName, since the int cast throws on a missing attribute.
        /// </summary>
        protected static XElement OnServer(string container, string idName, int id)
        {
            lock (GameServer.Sync)
            {
                XElement record = GameServer.Data.Element(container).Elements().FirstOrDefault(e => (int)e.Attribute(idName) == id);
                return record == null ? null : new XElement(record);
            }
        }

        /// <summary>
        /// Expects the record to exist; it returns null only when the attribute is missing.
        /// </summary>
        protected static string OnServer(string container, string idName, int id, string attribute)
        {
            return (string)OnServer(container, idName, id).Attribute(attribute);
        }

        protected static void SetOnServer(string container, string idName, int id, string attribute, object value)
        {
            lock (GameServer.Sync)
            {
                // Edits the live record rather than a copy. First throws if no record matches.
                GameServer.Data.Element(container).Elements().First(e => (int)e.Attribute(idName) == id).SetAttributeValue(attribute, value);
            }
        }

        protected static XElement OnServer(string container)
        {
            lock (GameServer.Sync)
            {
                // A missing container yields an empty element with that name, so callers can
                // enumerate without a null check.
                return new XElement(GameServer.Data.Element(container) ?? new XElement(container));
            }
        }

        protected void Cache(string fileName, XElement answer)
        {
            string folder = Path.Combine(DataPath, "Data", "Local");
            Directory.CreateDirectory(folder);
            // Writes the XML under DataPath/Data/Local, where the client finds it when it starts.
            System.IO.File.WriteAllText(Path.Combine(folder, fileName), answer.ToString());
        }

        protected static XElement NewCrew(string name, int designId, int level, int starterRoomId, params object[] more)
        {
            // Builds a Character record with id 0 on ship 1. The extra values in more are added as
            // further attributes or children.
            return new XElement("Character", new XAttribute("CharacterId", 0), new XAttribute("CharacterName", name), new XAttribute("CharacterDesignId", designId),
                new XAttribute("Level", level), new XAttribute("RoomId", starterRoomId), new XAttribute("ShipId", 1), more);
        }

        protected static void SetMinerals(int quantity)
        {
            SetOnServer("Items", "ItemId", PlayerShip.ship.MineralItem.ItemId, "Quantity", quantity);
            // Updates the server and the client together so they agree without a refetch.
            PlayerShip.ship.TotalMinerals = quantity;
        }

        protected static void SetStarbux(int credits)
        {
            SetOnServer("Users", "Id", Player.Id, "Credits", credits);
            Player.Credits = credits;
        }

        protected void StartToMainScene()
        {
            Example.Program.StartGame(Server, DataPath);
            Example.Program.RunLoading();
            Assert.Equal("MainScene", Scene);
        }

        protected void Restart()
        {
            // Only the client side is reset; the server keeps its data, so a restart checks what
            // was saved.
            StandIn.Reset();
            StartToMainScene();
        }

        // The new player starts with these records (Character, Research, ...) beside the seed's starter ship.
        protected void StartWith(params XElement[] extra)
        {
            lock (GameServer.Sync)
            {
                foreach (XElement record in extra)
                {
                    // The container name is the record name plus "s", as Character to Characters,
                    // except that Research maps to Researches.
                    GameServer.Data.Element("Starter").Element(record.Name == "Research" ? "Researches" : record.Name + "s").Add(record);
                }
            }
            StartToMainScene();
        }

        protected void StartIn(int allianceId, string membership)
        {
            lock (GameServer.Sync)
            {
                XElement starter = GameServer.Data.Element("Starter").Element("User");
                starter.SetAttributeValue("AllianceId", allianceId);
                // First throws if allianceId is not in the server's Alliances.
                starter.SetAttributeValue("AllianceName", (string)GameServer.Data.Element("Alliances").Elements().First(a => (int)a.Attribute("AllianceId") == allianceId).Attribute("AllianceName"));
                starter.SetAttributeValue("AllianceMembership", membership);
            }
            StartToMainScene();
            RunUntil(() => SingletonManager<AllianceManager>.Instance.playerAlliance != null);
        }

        // Taps the menu's button on the HUD (or on the given panel) and answers the menu it opened.
        protected static T Open<T>(GameObject hud = null) where T : MenuPanel
        {
            // Looks for a child named after the type plus "Button", as ChatMenuPanelButton, and
            // Last picks the most recently opened panel.
            Click((hud ?? UI.uiLayer).transform.Find(typeof(T).Name + "Button").gameObject);
            return UI.menuPanel.GetComponentsInChildren<T>().Last();
        }

        /// <summary>
        /// The array order must match the ChatMenuTab values, since the enum is used as an index.
        /// </summary>
        protected static GameObject TabButton(ChatMenuPanel menu, ChatMenuTab tab) => new[] { menu.publicChatTabButton, menu.allianceChatTabButton, menu.marketChatTabButton, menu.friendsChatTabButton, menu.inboxChatTabButton }[(int)tab];

        protected static T OpenChat<T>(ChatMenuTab tab) where T : ChatTab
        {
            ChatMenuPanel menu = Open<ChatMenuPanel>();
            Click(TabButton(menu, tab));
            return menu.GetComponentsInChildren<T>(true)[0];
        }

        protected static string[] Texts(ChatTab tab) => tab.chatListPrefab.GetComponentsInChildren<ChatCell>(true).Select(c => c.messageText.text).ToArray();

        /// <summary>
        /// Clicks through the Button directly with null event data, skipping the event system.
        /// </summary>
        protected static void Click(GameObject button) => button.GetComponent<Button>().OnPointerClick(null);

        protected static void Yes()
        {
            RunUntil(() => UI.optionPanel.yesButton.interactable);
            Click(UI.optionPanel.yesButton.gameObject);
        }

        protected static void Tap(GameObject target)
        {
            // The StandIn mouse goes down before OnPointerDown and up before OnPointerUp and the
            // click, so code reading the mouse state sees a matching press and release.
            PointerEventData data = new PointerEventData { position = target.transform.position, pointerPress = target };
            StandIn.SetMouse(target.transform.position, true);
            target.GetComponent<EventTrigger>().OnPointerDown(data);
            StandIn.SetMouse(target.transform.position, false);
            target.GetComponent<EventTrigger>().OnPointerUp(data);
            target.GetComponent<EventTrigger>().OnPointerClick(data);
        }

        protected static void RunUntil(Func<bool> done, int frames = 3000)
        {
            // Fails the test if done is not true within the given number of frames, 3000 by
            // default.
            Assert.True(StandIn.RunUntil(done, frames));
        }

        public void Dispose()
        {
            // The exceptions are copied before Reset clears the StandIn state. The assert comes
            // last so the folder is deleted even when the test fails.
            Exception[] logged = StandIn.Exceptions.ToArray();
            StandIn.Reset();
            Directory.Delete(DataPath, true);
            Assert.Empty(logged);
        }
    }
}
