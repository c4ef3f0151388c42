// Stand-in for Unity (UnityEngine.UI.Slider), written from its callers.
namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEngine.Events.UnityEvent<float>
        {
        }

        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Range changes clamp value silently here; Unity's setters fire onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return Mathf.Clamp(current, minValue, maxValue); }
            set
            {
                float before = this.value;
                current = Mathf.Clamp(value, minValue, maxValue);
                if (this.value != before)
                {
                    onValueChanged.Invoke(this.value);
                }
            }
        }
    }
}
