// Stand-in for Unity (UnityEngine.AsyncOperation), written from its callers: a scene load that StandIn.Tick completes.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal bool additive;

        internal AsyncOperation()
        {
        }

        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0.9f;
    }
}
