/*
 * Flat settings record: a minimum client value, a float ServerSettingVersion, one double version
 * per design data category, a background id, sale and limited catalog types with an argument, and
 * two crew ids.
 */
namespace PixelStarships
{
    public class Setting
    {
        public double MinimumClientVersion;
        public float ServerSettingVersion;
        public double FileVersion;
        public double SpriteVersion;
        public double BackgroundVersion;
        public double ShipDesignVersion;
        public double RoomDesignVersion;
        public double CharacterDesignVersion;
        public double ItemDesignVersion;
        public double CraftDesignVersion;
        public double MissileDesignVersion;
        public double LeagueVersion;
        public double AchievementDesignVersion;
        public double RoomDesignPurchaseVersion;
        public double RoomDesignSpriteVersion;
        public double MissionDesignVersion;
        public double AnimationVersion;
        public double ResearchDesignVersion;
        public double TrainingDesignVersion;
        public double ChallengeDesignVersion;
        public int BackgroundId;
        public SaleType SaleType;
        /// <summary>
        /// Typed as SaleType, so it takes the same None, Room or Character values.
        /// </summary>
        public SaleType LimitedCatalogType;
        public int LimitedCatalogArgument;
        public int CommonCrewId;
        public int HeroCrewId;
    }
}
