/*
 * Maps an animation id to a comma-separated list of sprite ids, resolved into sprites on demand.
 */
using System.Collections.Generic;

namespace PixelStarships
{
    public class Animation
    {
        public int AnimationId;
        public string SpriteIds;

        /// <summary>
        /// Builds a fresh list on every read; ids come from Background.ParseIds, so bad entries are
        /// dropped, and an id whose lookup returns null is skipped.
        /// </summary>
        public List<Sprite> AnimationSprites
        {
            get
            {
                var sprites = new List<Sprite>();
                foreach (var id in Background.ParseIds(SpriteIds))
                {
                    var sprite = SingletonManager<SpriteManager>.Instance.GetSpriteById(id);
                    if (sprite != null)
                        sprites.Add(sprite);
                }
                return sprites;
            }
        }
    }
}
