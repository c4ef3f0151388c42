// Stand-in for Unity (UnityEngine.Canvas), written from its callers.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}
