// Stand-in for Unity (UnityEngine.Mathf), written from its callers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only the helpers callers use; RoundToInt sends halves to the even integer, so 2.5 gives 2
    /// and 3.5 gives 4.
    /// </summary>
    public static class Mathf
    {
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Abs(int value) => Math.Abs(value);
        public static float Abs(float f) => Math.Abs(f);
        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }
}
