/*
 * Kinds of cell in a friend list, Friend as zero value.
 */
namespace PixelStarships
{
    public enum FriendCellType
    {
        Friend,
        FacebookInvite,
        AddFriend,
        GroupChat
    }
}
