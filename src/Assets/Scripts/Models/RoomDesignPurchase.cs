/*
 * Purchase record: room design id with a level and quantity.
 */
namespace PixelStarships
{
    public class RoomDesignPurchase
    {
        public int RoomDesignId;
        public int Level;
        public int Quantity;
    }
}
