/*
 * Message activity kinds, None first, carried in Message's ActivityType field.
 */
namespace PixelStarships
{
    public enum ActivityType
    {
        None,
        Application,
        Joined,
        MembershipChanged,
        AllianceSettingsUpdated,
        Replay,
        MarketSold,
        Reward,
        RewardCollected,
        Invited,
        Unfriended,
        BattleMatched,
        BattleLoadProgress
    }
}
