// Stand-in for Unity (UnityEngine.Application), written from its callers; the host sets its values.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "PixelStarshipsData");
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;

        /// <summary>
        /// Only records and logs the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            StandIn.OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }
}
