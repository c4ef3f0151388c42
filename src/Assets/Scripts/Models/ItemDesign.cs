/*
 * Item design record: type and enhancement, costs, space, build time, drop chance and sprite ids.
 * Linked objects are resolved on every read rather than stored: RequiredResearchDesignId goes to
 * ResearchManager.GetResearch, craft and missile designs come from RoomManager, sprites from
 * SpriteManager.
 */
namespace PixelStarships
{
    public class ItemDesign
    {
        public int ItemDesignId;
        public string ItemDesignName;
        public string ItemDesignDescription;
        public ItemType ItemType;
        public ItemSubType ItemSubType;
        public EnhancementType EnhancementType;
        public int RootItemDesignId;
        public int Level;
        public int Rank;
        public int MinRoomLevel;
        public int MineralCost;
        public int GasCost;
        /// <summary>
        /// Summed by Ship.GetTotalItemsQueuedByRoomDesign over every queued item.
        /// </summary>
        public int ItemSpace;
        /// <summary>
        /// Seconds; Room adds it to the manufacture start date to find when an item finishes.
        /// </summary>
        public int BuildTime;
        public int DropChance;
        public int RequiredResearchDesignId;
        public int CraftDesignId;
        public int MissileDesignId;
        public int ImageSpriteId;
        public int LogoSpriteId;

        public Research RequiredResearch
        {
            get { return SingletonManager<ResearchManager>.Instance.GetResearch(RequiredResearchDesignId); }
        }

        public CraftDesign CraftDesign
        {
            get { return SingletonManager<RoomManager>.Instance.GetCraftDesignById(CraftDesignId); }
        }

        public MissileDesign MissileDesign
        {
            get { return SingletonManager<RoomManager>.Instance.GetMissileDesignById(MissileDesignId); }
        }

        public Sprite ImageSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ImageSpriteId); }
        }

        public Sprite LogoSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(LogoSpriteId); }
        }
    }
}
