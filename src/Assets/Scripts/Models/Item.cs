/*
 * Stack of one item design on a ship with its quantity; the design resolves through ItemManager on
 * each read.
 */
namespace PixelStarships
{
    public class Item
    {
        public int ItemId;
        public int ItemDesignId;
        public int Quantity;
        public int ShipId;
        public Ship ship;

        public ItemDesign ItemDesign
        {
            get { return SingletonManager<ItemManager>.Instance.GetItemDesignByID(ItemDesignId); }
        }
    }
}
