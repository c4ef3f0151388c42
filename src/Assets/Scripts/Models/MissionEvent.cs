/*
 * Mission rewards: up to two item designs with quantities, plus Starbux.
 */
namespace PixelStarships
{
    public class MissionEvent
    {
        public int MissionDesignId;
        public int RewardItemDesignId1;
        public int RewardItemQuantity1;
        public int RewardItemDesignId2;
        public int RewardItemQuantity2;
        public int StarbuxReward;
    }
}
