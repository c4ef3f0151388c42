/*
 * Challenge definition record: name, description, end date, scoring argument, lives, entry fee,
 * and free-first, realtime and root achievement settings.
 */
using System;

namespace PixelStarships
{
    public class ChallengeDesign
    {
        public int ChallengeDesignId;
        public string Name;
        public string Description;
        public DateTime EndDate;
        public int ChallengeScoringArgument;
        public int Lives;
        public int EntryFee;
        public bool IsFirstFree;
        public bool IsRealtime;
        public int RootAchievementDesignId;
    }
}
