/*
 * Holds a player's profile, alliance, crew donation and challenge data. Its sprite properties look
 * up the icons through SpriteManager on each read.
 */
using System;

namespace PixelStarships
{
    public class User
    {
        public int Id;
        public string Name;
        public string Email;
        public string LanguageKey;
        public int Credits;
        public int Trophy;
        public int IconSpriteId;
        public DateTime LastLoginDate;
        public TimeSpan serverTimeDiff;
        public int AllianceId;
        public string AllianceName;
        public int AllianceSpriteId;
        public AllianceMembership AllianceMembership;
        public int CrewDonated;
        public int CrewReceived;
        public int ChallengeDesignId;
        public int LastChallengeDesignId;
        public int ChallengeWins;
        public int ChallengeLosses;
        public string UnlockedShipDesignIds;

        public Sprite IconSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(IconSpriteId); }
        }

        public Sprite AllianceSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(AllianceSpriteId); }
        }

        /// <summary>
        /// UnlockedShipDesignIds is kept as one string. Each call parses it again through
        /// Background.ParseIds before the Contains check, so repeated calls repeat the parse.
        /// </summary>
        public bool HasUnlockedShipDesign(int shipDesignId)
        {
            return Background.ParseIds(UnlockedShipDesignIds).Contains(shipDesignId);
        }
    }
}
