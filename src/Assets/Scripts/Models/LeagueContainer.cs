/*
 * Holds the League list copied from PSObject.DeserializeList over League elements in the given
 * XML.
 */
using System.Collections.Generic;

namespace PixelStarships
{
    public class LeagueContainer
    {
        public List<League> leagues = new List<League>();

        public static LeagueContainer LoadFromText(string xml)
        {
            return new LeagueContainer { leagues = new List<League>(PSObject.DeserializeList<League>(xml, "League")) };
        }
    }
}
