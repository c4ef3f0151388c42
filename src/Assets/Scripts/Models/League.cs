/*
 * Trophy range of a league with its background sprite id.
 */
namespace PixelStarships
{
    public class League
    {
        public int MinTrophy;
        public int MaxTrophy;
        public int BackgroundSpriteId;
    }
}
