// Stand-in for Unity (UnityEngine.RectTransform), written from its callers; every GameObject has one.
namespace UnityEngine
{
    /// <summary>
    /// No anchors are kept, so sizeDelta is always the full rect size: with size 100 by 100, pivot
    /// 0.5 and position (10,0), offsetMin is (-40,-50), and setting offsetMax to (80,50) gives size
    /// 120 by 100 at (20,0).
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPositionValue.x, localPositionValue.y); }
            set { localPositionValue = new Vector3(value.x, value.y, localPositionValue.z); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Rect rect => new Rect(-pivotValue.x * sizeDeltaValue.x, -pivotValue.y * sizeDeltaValue.y, sizeDeltaValue.x, sizeDeltaValue.y);

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - sizeDeltaValue.x * pivotValue.x, a.y - sizeDeltaValue.y * pivotValue.y);
            }
            set
            {
                SetOffsets(value, offsetMax);
            }
        }

        public Vector2 offsetMax
        {
            get { return offsetMin + sizeDeltaValue; }
            set { SetOffsets(offsetMin, value); }
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDeltaValue = max - min;
            anchoredPosition = new Vector2(min.x + sizeDeltaValue.x * pivotValue.x, min.y + sizeDeltaValue.y * pivotValue.y);
        }
    }
}
