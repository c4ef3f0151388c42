// Stand-in for Unity (UnityEngine.UI.Slider), written from its callers.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        private float current;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return Mathf.Clamp(current, minValue, maxValue); }
            set { current = Mathf.Clamp(value, minValue, maxValue); }
        }
    }
}
