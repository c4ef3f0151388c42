/*
 * Plain record linking a user to an achievement design by id.
 */
namespace PixelStarships
{
    public class Achievement
    {
        public int AchievementId;
        public int UserId;
        public int AchievementDesignId;
    }
}
