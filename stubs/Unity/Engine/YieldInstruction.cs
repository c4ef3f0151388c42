// Stand-in for Unity (UnityEngine.YieldInstruction), written from its callers.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
