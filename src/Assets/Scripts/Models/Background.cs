/*
 * Background record whose far, medium and close object sprite ids are stored as comma-separated
 * strings and exposed as integer lists through ParseIds, which Animation also uses.
 */
using System.Collections.Generic;

namespace PixelStarships
{
    public class Background
    {
        public int BackgroundId;
        public BackgroundType BackgroundType;
        public int BackgroundSpriteId;
        public string FarObjectSpriteIds;
        public string MediumObjectSpriteIds;
        public string CloseObjectSpriteIds;

        public List<int> _farObjectSpriteIDs
        {
            get { return ParseIds(FarObjectSpriteIds); }
        }

        public List<int> _mediumObjectSpriteIDs
        {
            get { return ParseIds(MediumObjectSpriteIds); }
        }

        public List<int> _closeObjectSpriteIDs
        {
            get { return ParseIds(CloseObjectSpriteIds); }
        }

        /// <summary>
        /// Null reads as empty, and parts int.TryParse rejects are dropped, so "4,x, 7" gives [4,
        /// 7] and "" gives an empty list.
        /// </summary>
        public static List<int> ParseIds(string ids)
        {
            var list = new List<int>();
            foreach (var part in (ids ?? string.Empty).Split(','))
            {
                int id;
                if (int.TryParse(part, out id))
                    list.Add(id);
            }
            return list;
        }
    }
}
