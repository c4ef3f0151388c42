// Stand-in for Unity (UnityEngine.AudioSource), written from its callers: keeps what it is asked to play.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip is not null;

        public void Stop() => isPlaying = false;
    }
}
