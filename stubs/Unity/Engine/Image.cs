// Stand-in for Unity (UnityEngine.UI.Image), written from its callers.
namespace UnityEngine.UI
{
    /// <summary>
    /// SetNativeSize copies the sprite's rect size unchanged; fillAmount is clamped to the range 0
    /// to 1.
    /// </summary>
    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        private float fill = 1f;

        public UnityEngine.Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public Type type { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }

        public void SetNativeSize()
        {
            if (sprite is not null)
            {
                ((RectTransform)transform).sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }
}
