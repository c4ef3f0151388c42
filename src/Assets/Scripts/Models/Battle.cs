/*
 * Battle record holding both sides as user ids, User and Ship objects and XML strings, plus win
 * rewards; ChallengeDesign is looked up through ChallengeManager on every read rather than stored.
 */
namespace PixelStarships
{
    public class Battle
    {
        public int BattleId;
        public int ChallengeDesignId;
        public int MissionDesignId;
        public int AttackingUserId;
        public int DefendingUserId;
        public User AttackingUser;
        public User DefendingUser;
        public Ship AttackingShip;
        public Ship DefendingShip;
        public string AttackingShipXml;
        public string DefendingShipXml;
        public int StationShipDesignId;
        public int WinMineralsResult;
        public int WinGasResult;
        public int WinTrophyResult;

        public ChallengeDesign ChallengeDesign
        {
            get { return SingletonManager<ChallengeManager>.Instance.GetChallengeDesignById(ChallengeDesignId); }
        }
    }
}
