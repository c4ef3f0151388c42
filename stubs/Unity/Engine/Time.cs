// Stand-in for Unity (UnityEngine.Time), written from its callers; StandIn.Tick advances it.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 1f / 30f;
    }
}
