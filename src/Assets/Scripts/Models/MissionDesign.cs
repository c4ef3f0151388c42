/*
 * Minimal record carrying only a mission design id, nothing more.
 */
namespace PixelStarships
{
    public class MissionDesign
    {
        public int MissionDesignId;
    }
}
