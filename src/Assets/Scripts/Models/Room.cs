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
            get { throw new NotImplementedException("[Crafting]"); }
            set { throw new NotImplementedException("[Crafting]"); }
        }

        public Item ManufactureItem
        {
            get { throw new NotImplementedException("[Crafting]"); }
        }

        public double ManufactureTimeRemaining
        {
            get { throw new NotImplementedException("[Crafting]"); }
        }

        public int GetManufactureItemCount(int itemDesignId)
        {
            throw new NotImplementedException("[Crafting]");
        }

        public void UpdateManufactureQueue()
        {
            throw new NotImplementedException("[Crafting]");
        }
    }
}
