/*
 * Achievement design record with its own id, root design id and title.
 */
namespace PixelStarships
{
    public class AchievementDesign
    {
        public int AchievementDesignId;
        public int RootAchievementDesignId;
        public string AchievementTitle;
    }
}
