// Stand-in for Unity (UnityEngine.SceneManagement.Scene), written from its callers.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Equal when wrapping the same SceneData; a default Scene wraps none, so it is not loaded.
    /// </summary>
    public struct Scene
    {
        internal SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !ReferenceEquals(a.data, b.data);

        public override bool Equals(object obj) => obj is Scene s && s == this;
        public override int GetHashCode() => data == null ? 0 : data.GetHashCode();
    }
}
