// Stand-in for Unity (UnityEngine.CustomYieldInstruction), written from its callers: a coroutine waits while keepWaiting.
namespace UnityEngine
{
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
}
