/*
 * Holds the app's connection and storage settings on a singleton. The static flag is raised while
 * a scene change is under way.
 */
using UnityEngine;

namespace PixelStarships
{
    public class Configuration : SingletonManager<Configuration>
    {
        public static bool sceneTransitioning;

        public string Server = "127.0.0.1:8008";
        public string ServerName = "Local";
        public string PublicChatChannel = "public";
        public string AppStoreLink = "http://www.game-site.example/appstore";
        public bool ShouldHideEnglish = false;

        public string ServerUrl
        {
            // Prefixes plain HTTP to the host:port in Server.
            get { return "http://" + Server; }
        }

        public string DeviceStoragePath
        {
            get { return Application.persistentDataPath; }
        }
    }
}
