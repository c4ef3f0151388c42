/*
 * Room design record: type, level, size, capacity, costs, construction time, manufacturing
 * settings and sprite ids. Sprites resolve through SpriteManager and the missile design through
 * RoomManager on every read. Upgrades are linked backwards: each design names the one it upgrades
 * from.
 */
namespace PixelStarships
{
    public class RoomDesign
    {
        public int RoomDesignId;
        public string RoomName;
        public string RoomShortName;
        public RoomType RoomType;
        public int Level;
        public int Rows;
        public int Columns;
        /// <summary>
        /// Summed by Ship per room type to give crew, resource and storage capacities.
        /// </summary>
        public int Capacity;
        public int MinShipLevel;
        public int MineralCost;
        public int GasCost;
        public int ConstructionTime;
        public int UpgradeFromRoomDesignId;
        public ItemType ManufactureType;
        public int ManufactureCapacity;
        public int ItemRank;
        public int ImageSpriteId;
        public int LogoSpriteId;
        public int ConstructionSpriteId;
        public int MissileDesignId;

        public RoomDesign UpgradedRoomDesign
        {
            get
            {
                // Scans a snapshot of RoomManager's roomDesignStack for the first design whose
                // UpgradeFromRoomDesignId equals this id; null when none does, as for the last
                // design in a chain.
                foreach (RoomDesign design in SingletonManager<RoomManager>.Instance.roomDesignStack.ToArray())
                {
                    if (design.UpgradeFromRoomDesignId == RoomDesignId)
                        return design;
                }
                return null;
            }
        }

        public Sprite InteriorSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ImageSpriteId); }
        }

        public Sprite LogoSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(LogoSpriteId); }
        }

        public Sprite ConstructionSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ConstructionSpriteId); }
        }

        public MissileDesign MissileDesign
        {
            get { return SingletonManager<RoomManager>.Instance.GetMissileDesignById(MissileDesignId); }
        }
    }
}
