/*
 * Room states; Ship ignores Inventory rooms for capacity and type checks.
 */
namespace PixelStarships
{
    public enum RoomStatus
    {
        None,
        Normal,
        Upgrading,
        Inventory
    }
}
