// The host's part: starts the stand-in server, points the game at it, loads LoadingScene and runs the frame loop.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using PixelStarships;
using StandInServer;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The data directory defaults to a folder under the system temp path; a --data flag
            // replaces it.
            string data = Path.Combine(Path.GetTempPath(), "PixelStarshipsExample");
            int frames = 0;
            // Flags are read in pairs: a flag in the last position has no value and is ignored, a
            // repeated flag keeps its last value, and a --frames value that is not an integer
            // makes int.Parse throw.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
                else if (args[i] == "--frames")
                {
                    frames = int.Parse(args[i + 1]);
                }
            }
            // The server's state lives in the data directory. It is restored here when an earlier
            // run saved it, and it is saved again before the server stops.
            string serverState = Path.Combine(data, "ServerState.xml");
            int port = GameServer.FreePort();
            if (System.IO.File.Exists(serverState))
            {
                GameServer.Start(port, serverState);
            }
            else
            {
                GameServer.Start(port);
            }
            StartGame("127.0.0.1:" + port, data);
            RunLoading();
            // Whether MainScene was reached is recorded before the extra frames run, but the error
            // check in the exit code is made again after them.
            bool reached = SceneManager.GetActiveScene().name == "MainScene";
            for (int i = 0; i < frames; i++)
            {
                StandIn.Tick();
            }
            // The printed line shows the error panel's message when one is showing, and otherwise
            // the active scene's name.
            Console.WriteLine(ErrorShown() ? "Error panel: " + TempSingleton<DownloadSceneController>.Instance.notificationMessageText.text : "Active scene: " + SceneManager.GetActiveScene().name);
            GameServer.Data.Save(serverState);
            GameServer.Stop();
            // The exit code is 0 only when loading reached MainScene and no error panel is
            // showing; otherwise it is 1.
            return reached && !ErrorShown() ? 0 : 1;
        }

        public static void StartGame(string server, string dataDirectory)
        {
            // The directory is created before it becomes the game's persistent data path, and
            // scenes are registered before LoadScene asks for LoadingScene by name.
            Directory.CreateDirectory(dataDirectory);
            Application.persistentDataPath = dataDirectory;
            Scenes.Register();
            SingletonManager<Configuration>.Instance.Server = server;
            SceneManager.LoadScene("LoadingScene");
        }

        public static void RunLoading()
        {
            // Waiting stops at the main scene, at an error panel, or at the beta notice.
            Func<bool> done = () => SceneManager.GetActiveScene().name == "MainScene" || ErrorShown() || NoticeShown();
            StandIn.RunUntil(done, 30 * 600);
            // Only one notice is dismissed. Clicking the panel's button runs
            // HideNotificationPanel, which Scenes.LoadingScene wires to it, and then the same wait
            // starts again.
            if (NoticeShown())
            {
                DownloadSceneController controller = TempSingleton<DownloadSceneController>.Instance;
                Console.WriteLine("Notice: " + controller.notificationTitleText.text + " - tapping " + controller.notificationConfirmText.text);
                controller.notificationPanel.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                StandIn.RunUntil(done, 30 * 600);
            }
        }

        public static bool ErrorShown()
        {
            DownloadSceneController controller = TempSingleton<DownloadSceneController>.Instance;
            // An active notification panel counts as an error only when it is not the beta notice.
            // When no controller instance exists, neither check reports a panel.
            return controller != null && controller.notificationPanel.activeSelf && !NoticeShown();
        }

        public static bool NoticeShown()
        {
            DownloadSceneController controller = TempSingleton<DownloadSceneController>.Instance;
            return controller != null && controller.notificationPanel.activeSelf && controller.notificationTitleText.text == "Running Beta Version";
        }
    }
}
