// Stand-in for Unity (UnityEngine.SceneManagement.LoadSceneMode), written from its callers.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
