/*
 * Friend list entry: user id, name, trophy count and relationship type.
 */
namespace PixelStarships
{
    public class Friend
    {
        public int FriendUserId;
        public string Name;
        public int FriendTrophy;
        public FriendType FriendType;
    }
}
