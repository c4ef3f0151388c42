// Stand-in for Unity: the state of one loaded scene, behind the Scene handle.
namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal readonly string name;
        internal bool loaded;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }
}
