/*
 * Links a room design to a sprite id and animation id.
 */
namespace PixelStarships
{
    public class RoomDesignSprite
    {
        public int RoomDesignId;
        public int SpriteId;
        public int AnimationId;
    }
}
