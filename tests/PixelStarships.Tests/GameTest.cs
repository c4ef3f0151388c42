using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using StandInServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PixelStarships.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public readonly int Port = GameServer.FreePort();

        public ServerFixture()
        {
            GameServer.Start(Port);
        }

        public void Dispose()
        {
            GameServer.Stop();
        }
    }

    public abstract class GameTest : IClassFixture<ServerFixture>, IDisposable
    {
        protected readonly string Server;
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "PixelStarshipsTests", Guid.NewGuid().ToString("N"));

        protected GameTest(ServerFixture server)
        {
            StandIn.Reset();
            Server = "127.0.0.1:" + server.Port;
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
            Application.version = "1.0";
            Application.systemLanguage = SystemLanguage.English;
        }

        protected static MainSceneUIManager UI => TempSingleton<MainSceneUIManager>.Instance;
        protected static ShipEntity PlayerShip => TempSingleton<MainSceneController>.Instance.playerShipEntity;
        protected static SelectionMenu Menu => UI.selectionMenu.GetComponent<SelectionMenu>();

        protected static XElement OnServer(string container, string idName, int id)
        {
            lock (GameServer.Sync)
            {
                XElement record = GameServer.Data.Element(container).Elements().FirstOrDefault(e => (int)e.Attribute(idName) == id);
                return record == null ? null : new XElement(record);
            }
        }

        protected static string OnServer(string container, string idName, int id, string attribute)
        {
            return (string)OnServer(container, idName, id).Attribute(attribute);
        }

        protected static void SetOnServer(string container, string idName, int id, string attribute, object value)
        {
            lock (GameServer.Sync)
            {
                GameServer.Data.Element(container).Elements().First(e => (int)e.Attribute(idName) == id).SetAttributeValue(attribute, value);
            }
        }

        protected static XElement Seed(string container)
        {
            lock (GameServer.Sync)
            {
                return new XElement(GameServer.Data.Element(container));
            }
        }

        protected void Cache(string fileName, XElement answer)
        {
            string folder = Path.Combine(DataPath, "Data", "Local");
            Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(Path.Combine(folder, fileName), answer.ToString());
        }

        protected void StartToMainScene()
        {
            Example.Program.StartGame(Server, DataPath);
            Example.Program.RunLoading();
            Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        }

        protected static void Tap(GameObject target)
        {
            PointerEventData data = new PointerEventData { position = target.transform.position, pointerPress = target };
            StandIn.SetMouse(target.transform.position, true);
            target.GetComponent<EventTrigger>().OnPointerDown(data);
            StandIn.SetMouse(target.transform.position, false);
            target.GetComponent<EventTrigger>().OnPointerUp(data);
            target.GetComponent<EventTrigger>().OnPointerClick(data);
        }

        protected static void RunUntil(Func<bool> done, int frames = 3000)
        {
            Assert.True(StandIn.RunUntil(done, frames));
        }

        public void Dispose()
        {
            Exception[] logged = StandIn.Exceptions.ToArray();
            StandIn.Reset();
            Directory.Delete(DataPath, true);
            Assert.Empty(logged);
        }
    }
}
