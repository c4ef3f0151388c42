/*
 * One character part with four sprite ids, standard and action, each with a border sprite. Every
 * property resolves its id through SpriteManager on each read; nothing is cached, so changing an
 * id takes effect on the next read.
 */
namespace PixelStarships
{
    public class CharacterPart
    {
        public int StandardSpriteId;
        public int StandardBorderSpriteId;
        public int ActionSpriteId;
        public int ActionBorderSpriteId;

        public Sprite StandardSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(StandardSpriteId); }
        }

        public Sprite StandardBorderSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(StandardBorderSpriteId); }
        }

        public Sprite ActionSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ActionSpriteId); }
        }

        public Sprite ActionBorderSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ActionBorderSpriteId); }
        }
    }
}
