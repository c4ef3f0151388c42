// Stand-in for Unity (UnityEngine.WaitForFixedUpdate), written from its callers: resumes the next frame.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
