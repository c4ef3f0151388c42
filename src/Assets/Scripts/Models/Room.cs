/*
 * A ship room placed by row and column, its design found through RoomManager by id. Manufacturing
 * is a comma-separated string of item design ids plus the start time of the head item; the queue
 * property parses and rewrites that string, and the other members read the head item, its time
 * left, or move finished items into the ship's stock.
 */
using System;
using System.Collections.Generic;

namespace PixelStarships
{
    public class Room
    {
        public int RoomId;
        public int ShipId;
        public int RoomDesignId;
        public int Row;
        public int Column;
        public RoomStatus RoomStatus;
        public string ManufactureItemDesignIds = string.Empty;
        public DateTime ManufactureStartDate;
        public Ship ship;
        public List<RoomAction> RoomActions = new List<RoomAction>();

        public RoomDesign RoomDesign
        {
            get { return SingletonManager<RoomManager>.Instance.GetRoomDesignByID(RoomDesignId); }
        }

        public RoomType RoomType
        {
            get { return RoomDesign != null ? RoomDesign.RoomType : RoomType.None; }
        }

        public string ManufactureStartDateString
        {
            get { return ManufactureStartDate.ToString("yyyy-MM-ddTHH:mm:ss"); }
        }

        public List<int> ManufactureItemDesignIdQueue
        {
            get
            {
                List<int> queue = new List<int>();
                // Empty entries are skipped, so "" gives an empty queue and "3,,5" gives [3, 5]; a
                // non-numeric entry makes int.Parse throw.
                foreach (string id in ManufactureItemDesignIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    queue.Add(int.Parse(id));
                }
                return queue;
            }
            set { ManufactureItemDesignIds = string.Join(",", value); }
        }

        public Item ManufactureItem
        {
            get
            {
                List<int> queue = ManufactureItemDesignIdQueue;
                if (queue.Count == 0)
                {
                    return null;
                }
                // A new Item on each read, not one from the ship's list; changing it changes
                // nothing stored.
                return new Item { ItemDesignId = queue[0], Quantity = 1, ShipId = ShipId, ship = ship };
            }
        }

        public double ManufactureTimeRemaining
        {
            get
            {
                Item item = ManufactureItem;
                if (item == null)
                {
                    return 0;
                }
                // With start 10:00:00, BuildTime 60 and now 10:00:45 this returns 15; past the end
                // it returns 0.
                DateTime end = ManufactureStartDate.AddSeconds(item.ItemDesign.BuildTime);
                return Math.Max(0, (end - Singleton<SharedManager>.Instance.CurrentTime()).TotalSeconds);
            }
        }

        public int GetManufactureItemCount(int itemDesignId)
        {
            return ManufactureItemDesignIdQueue.FindAll(id => id == itemDesignId).Count;
        }

        public void UpdateManufactureQueue()
        {
            List<int> queue = ManufactureItemDesignIdQueue;
            DateTime now = Singleton<SharedManager>.Instance.CurrentTime();
            while (queue.Count > 0)
            {
                // Each finished item's end becomes the next start, so items run back to back: [A
                // 60s, B 30s] from 10:00:00 with now 10:01:40 completes both, start 10:01:30.
                DateTime end = ManufactureStartDate.AddSeconds(SingletonManager<ItemManager>.Instance.GetItemDesignByID(queue[0]).BuildTime);
                if (end > now)
                {
                    break;
                }
                // Needs ship set and already holding an Item of that design.
                ship.GetItemByItemDesignId(queue[0]).Quantity += 1;
                queue.RemoveAt(0);
                ManufactureStartDate = end;
            }
            ManufactureItemDesignIdQueue = queue;
        }
    }
}
