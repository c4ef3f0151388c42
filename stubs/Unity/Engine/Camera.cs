// Stand-in for Unity (UnityEngine.Camera), written from its callers.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
    }
}
