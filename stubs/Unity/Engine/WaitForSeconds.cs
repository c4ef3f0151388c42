// Stand-in for Unity (UnityEngine.WaitForSeconds), written from its callers: waits on Time.time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
