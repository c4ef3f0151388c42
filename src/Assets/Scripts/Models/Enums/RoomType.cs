/*
 * Room categories; Ship sums capacity by type and Room falls back to None.
 */
namespace PixelStarships
{
    public enum RoomType
    {
        None,
        Command,
        Bedroom,
        Mineral,
        Gas,
        Storage,
        Council,
        Laser,
        Missile,
        Craft,
        Training
    }
}
