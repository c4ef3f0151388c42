/*
 * A ship's rooms, crew, items and room actions as lists, with totals and capacities derived on
 * every read, mostly over ToArray snapshots. Capacities count only active rooms, those not in
 * inventory with a known design. Minerals and gas are ordinary items picked out by design
 * ItemType. ArrangeRoomActions must run once Rooms and RoomActions are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PixelStarships
{
    public class Ship
    {
        public delegate void ShipDelegate(Ship ship);

        public int ShipId;
        public int UserId;
        public int ShipDesignId;
        public string ShipName;
        public int AllianceId;
        public int AllianceSpriteId;
        public int UpgradeShipDesignId;
        public DateTime UpgradeStartDate;
        public List<Room> Rooms = new List<Room>();
        public List<Character> Characters = new List<Character>();
        public List<Item> itemList = new List<Item>();
        public List<RoomAction> RoomActions = new List<RoomAction>();

        public ShipDesign ShipDesign
        {
            get { return SingletonManager<ShipManager>.Instance.GetShipDesignById(ShipDesignId); }
        }

        public Sprite AllianceSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(AllianceSpriteId); }
        }

        public Item MineralItem
        {
            get { return GetResourceItem(ItemType.Mineral); }
        }

        public Item GasItem
        {
            get { return GetResourceItem(ItemType.Gas); }
        }

        public int TotalMinerals
        {
            // No mineral item reads as 0; setting goes through SetResource.
            get { return MineralItem != null ? MineralItem.Quantity : 0; }
            set { SetResource(ItemType.Mineral, value); }
        }

        public int TotalGas
        {
            get { return GasItem != null ? GasItem.Quantity : 0; }
            set { SetResource(ItemType.Gas, value); }
        }

        public int MineralCapacity
        {
            get { return CapacityOf(RoomType.Mineral); }
        }

        public int GasCapacity
        {
            get { return CapacityOf(RoomType.Gas); }
        }

        public int ItemCapacity
        {
            get { return CapacityOf(RoomType.Storage); }
        }

        public int CrewCapacity
        {
            get { return CapacityOf(RoomType.Bedroom); }
        }

        public int TotalItems
        {
            get
            {
                // Sums every non-resource stack, including items whose design is unknown: minerals
                // 500, gas 200, two missiles and three equipment give 5.
                return itemList.ToArray().Where(i => i.ItemDesign == null || (i.ItemDesign.ItemType != ItemType.Mineral && i.ItemDesign.ItemType != ItemType.Gas)).Sum(i => i.Quantity);
            }
        }

        public int TotalCrewInShip
        {
            // Crew with RoomId 0 are not counted as aboard.
            get { return Characters.ToArray().Count(c => c.RoomId != 0); }
        }

        public double UpgradeTimeRemaining
        {
            get
            {
                var upgradeDesign = SingletonManager<ShipManager>.Instance.GetShipDesignById(UpgradeShipDesignId);
                // Zero when no upgrade is set or its design is unknown; otherwise seconds left,
                // floored at 0.
                if (UpgradeShipDesignId == 0 || upgradeDesign == null)
                    return 0;
                var end = UpgradeStartDate.AddSeconds(upgradeDesign.UpgradeTime);
                return Math.Max(0, (end - Singleton<SharedManager>.Instance.CurrentTime()).TotalSeconds);
            }
        }

        public bool HasRoom(int roomId)
        {
            return Rooms.ToArray().Any(r => r.RoomId == roomId);
        }

        public bool HasRoomOfType(RoomType roomType)
        {
            return ActiveRooms.Any(r => r.RoomType == roomType);
        }

        public Item GetItemById(int itemId)
        {
            return itemList.ToArray().FirstOrDefault(i => i.ItemId == itemId);
        }

        public Item GetItemByItemDesignId(int itemDesignId)
        {
            return itemList.ToArray().FirstOrDefault(i => i.ItemDesignId == itemDesignId);
        }

        public int GetTotalItemsQueuedByRoomDesign(RoomDesign roomDesign)
        {
            // Sums ItemSpace of everything queued in active rooms with this design's
            // ManufactureType and ItemRank: two such rooms queuing items of space 1, 1 and 2 give
            // 4. Every queued id must resolve to a design.
            return ActiveRooms.Where(r => r.RoomDesign.ManufactureType == roomDesign.ManufactureType && r.RoomDesign.ItemRank == roomDesign.ItemRank)
                .SelectMany(r => r.ManufactureItemDesignIdQueue)
                .Sum(id => SingletonManager<ItemManager>.Instance.GetItemDesignByID(id).ItemSpace);
        }

        public void ArrangeRoomActions()
        {
            foreach (Room room in Rooms.ToArray())
            {
                // Replaces each room's list with only the ship actions for its RoomId; a room with
                // none gets an empty list.
                room.RoomActions = RoomActions.FindAll(a => a.RoomId == room.RoomId);
            }
        }

        private IEnumerable<Room> ActiveRooms
        {
            get { return Rooms.ToArray().Where(r => r.RoomStatus != RoomStatus.Inventory && r.RoomDesign != null); }
        }

        private int CapacityOf(RoomType roomType)
        {
            // Two active bedrooms of capacity 2 and 3 give CrewCapacity 5; no matching room gives
            // 0.
            return ActiveRooms.Where(r => r.RoomType == roomType).Sum(r => r.RoomDesign.Capacity);
        }

        private Item GetResourceItem(ItemType itemType)
        {
            // With several matches, the earliest in the list wins.
            return itemList.ToArray().FirstOrDefault(i => i.ItemDesign != null && i.ItemDesign.ItemType == itemType);
        }

        private void SetResource(ItemType itemType, int value)
        {
            var item = GetResourceItem(itemType);
            if (item == null)
            {
                // No resource item yet: uses the first design of that type in ItemManager's list;
                // if none exists the value is dropped.
                var design = SingletonManager<ItemManager>.Instance.itemDesignList.ToArray().FirstOrDefault(d => d.ItemType == itemType);
                if (design == null)
                    return;
                item = new Item { ItemDesignId = design.ItemDesignId, ShipId = ShipId, ship = this };
                itemList.Add(item);
            }
            // The value is stored as given; capacities are not applied here.
            item.Quantity = value;
        }
    }
}
