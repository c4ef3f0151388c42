/*
 * Turns an item box into a scratch card. Awake adds a cover and a hidden shine overlay and sends
 * drag events to Scratch. Each drag position marks one cell of a 3 by 3 grid, and the cover fades
 * by one ninth for each new cell. At six cells, AutoScratch fades the cover out and sets revealed,
 * which ends any further scratching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ScratchBoxGenerator : MonoBehaviour
    {
        private const int GridSize = 3;
        private const int CellsToReveal = 6;

        public GameObject itemIcon;
        public Text itemText;
        public bool revealed;

        private GameObject cover;
        private GameObject shine;
        private readonly HashSet<int> scratchedCells = new HashSet<int>();

        private void Awake()
        {
            cover = ShipEntity.CreateChild("Cover", transform);
            cover.AddComponent<Image>();
            cover.AddComponent<CanvasGroup>();
            shine = ShipEntity.CreateChild("Shine", transform, false);
            shine.AddComponent<Image>();
            shine.AddComponent<CanvasGroup>();
            foreach (EventTriggerType type in new[] { EventTriggerType.BeginDrag, EventTriggerType.Drag })
            {
                Singleton<SharedManager>.Instance.SetEventTrigger(gameObject, type, data => Scratch(data as PointerEventData));
            }
        }

        private void Scratch(PointerEventData data)
        {
            if (revealed)
            {
                return;
            }
            Rect rect = GetComponent<RectTransform>().rect;
            // Turns the pointer into an offset from this object's position so it can be tested
            // against the local rect.
            Vector3 local = (Vector3)data.position - transform.position;
            if (!rect.Contains(local))
            {
                return;
            }
            // Finds the cell from the offset. Example: for a rect 90 wide starting at x -45, a
            // local x of 10 gives (55/90) × 3 = 1.83, which is column 1. Rows work the same way,
            // and cells are numbered row × 3 + column.
            int column = (int)((local.x - rect.x) / rect.width * GridSize);
            int row = (int)((local.y - rect.y) / rect.height * GridSize);
            // The HashSet ignores repeat cells, so dragging over a cell again changes nothing.
            // Alpha example: 4 cells give 1 - 4/9 ≈ 0.56.
            scratchedCells.Add(row * GridSize + column);
            cover.GetComponent<CanvasGroup>().alpha = 1f - (float)scratchedCells.Count / (GridSize * GridSize);
            if (scratchedCells.Count >= CellsToReveal)
            {
                AutoScratch();
            }
        }

        /// <summary>
        /// This can also be called directly to reveal the item without scratching. revealed is set
        /// first, so later drags return early.
        /// </summary>
        public void AutoScratch()
        {
            revealed = true;
            Singleton<SharedManager>.Instance.FadePanel(cover, 0f, 0.3f, false, 0f, true);
        }

        public void AnimateShineEffect()
        {
            Singleton<SharedManager>.Instance.FadePanel(shine, 1f, 0.5f, true);
            iTween.ScaleFrom(shine, iTween.Hash("scale", new Vector3(1.3f, 1.3f, 1f), "time", 0.5f));
        }
    }
}
