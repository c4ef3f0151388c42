/*
 * Condition and action pair for a room, grouped by Ship.ArrangeRoomActions.
 */
namespace PixelStarships
{
    public class RoomAction
    {
        public int RoomId;
        public int ConditionTypeId;
        public int ActionTypeId;
    }
}
