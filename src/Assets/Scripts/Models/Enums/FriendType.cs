/*
 * Relationship states carried by Friend records, starting at FriendTypeFriend.
 */
namespace PixelStarships
{
    public enum FriendType
    {
        FriendTypeFriend,
        FriendTypeFacebookFriend,
        FriendTypeInvited,
        FriendTypeApproval,
        FriendTypeIgnore
    }
}
