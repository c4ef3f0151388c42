// Stand-in for Unity (UnityEngine.Input), written from its callers; the host sets it (or uses StandIn.SetMouse).
namespace UnityEngine
{
    public static class Input
    {
        internal static bool held;
        internal static bool down;
        internal static bool up;

        public static Vector3 mousePosition { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static int touchCount { get; set; }

        public static bool GetMouseButton(int button) => button == 0 && held;

        public static Touch GetTouch(int index) => new Touch { position = mousePosition };
    }
}
