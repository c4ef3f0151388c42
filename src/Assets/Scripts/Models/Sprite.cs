/*
 * Plain record linking a sprite id and key to its image file and Unity sprite.
 */
namespace PixelStarships
{
    public class Sprite
    {
        public int SpriteId;
        public string SpriteKey;
        public int ImageFileId;
        public UnityEngine.Sprite unitySprite;
    }
}
