/*
 * Shows one slot of a room's manufacture queue. The slot's item design is the queueIndex-th
 * distinct id in the room's queue. Update fills the progress bar each frame. For slot 0, it calls
 * finishAction once the room has items queued and no time remains.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class AmmoCraftingQueue : MonoBehaviour
    {
        public Room room;
        public Action finishAction;
        public int queueIndex;
        public Image itemIcon;
        public Image progressBar;
        public Text countText;

        private ItemDesign QueuedItemDesign
        {
            // Distinct merges repeated ids, so a queue of 5,5,7 gives design 5 to slot 0 and
            // design 7 to slot 1. An index past the end makes ElementAtOrDefault return 0.
            get { return SingletonManager<ItemManager>.Instance.GetItemDesignByID(room.ManufactureItemDesignIdQueue.Distinct().ElementAtOrDefault(queueIndex)); }
        }

        public void UpdateBar()
        {
            ItemDesign design = QueuedItemDesign;
            float progress = 0;
            // Only the front slot shows progress. Later slots, and a design with no build time,
            // stay at 0.
            if (queueIndex == 0 && design != null && design.BuildTime > 0)
            {
                progress = 1f - (float)(room.ManufactureTimeRemaining / design.BuildTime);
            }
            progressBar.fillAmount = progress;
        }

        public void UpdateUI()
        {
            ItemDesign design = QueuedItemDesign;
            if (design != null)
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(itemIcon, design.ImageSprite);
                // The count shows how many of this design are queued in total, since the slot
                // itself holds only one distinct id.
                countText.text = room.GetManufactureItemCount(design.ItemDesignId).ToString();
            }
        }

        private void Update()
        {
            if (room == null)
            {
                return;
            }
            UpdateBar();
            // finishAction runs again on every frame while these conditions hold.
            if (queueIndex == 0 && room.ManufactureItemDesignIds != string.Empty && room.ManufactureTimeRemaining <= 0 && finishAction != null)
            {
                finishAction();
            }
        }
    }
}
