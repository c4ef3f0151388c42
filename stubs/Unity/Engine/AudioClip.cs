// Stand-in for Unity (UnityEngine.AudioClip), written from its callers: a named silent clip.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip(string name = "")
        {
            this.name = name;
        }
    }
}
