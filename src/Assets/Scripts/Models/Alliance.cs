/*
 * Plain data record for one alliance: identity, name, description, country code, sprite, member
 * count, trophies, entry threshold, approval flag, ranking and its ship's user id.
 */
namespace PixelStarships
{
    public class Alliance
    {
        public int AllianceId;
        public string AllianceName;
        public string AllianceDescription;
        public string AllianceCountryCode;
        public int AllianceSpriteId;
        public int NumberOfMembers;
        public int Trophy;
        public int MinTrophyRequired;
        public bool RequiresApproval;
        public int Ranking;
        public int AllianceShipUserId;
    }
}
