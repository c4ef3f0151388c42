// Stand-in for Unity (UnityEngine.SceneManagement.SceneManager), written from its callers: scenes are built by builders the host registers.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int sceneCount => StandIn.loadedScenes.Count;

        public static Scene GetActiveScene() => new Scene(StandIn.activeScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !StandIn.loadedScenes.Contains(scene.data))
            {
                return false;
            }
            StandIn.activeScene = scene.data;
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(StandIn.loadedScenes.Find(s => s.name == name));

        /// <summary>
        /// Loads at once; Unity's LoadScene finishes on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => StandIn.LoadScene(sceneName, false);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => StandIn.LoadSceneAsync(sceneName, mode == LoadSceneMode.Additive);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        /// <summary>
        /// Unloads at once; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) => StandIn.UnloadScene(scene.data);
    }
}
