/*
 * Craft design whose missile design is looked up through RoomManager on each read.
 */
namespace PixelStarships
{
    public class CraftDesign
    {
        public int CraftDesignId;
        public int MissileDesignId;

        public MissileDesign MissileDesign
        {
            get { return SingletonManager<RoomManager>.Instance.GetMissileDesignById(MissileDesignId); }
        }
    }
}
