/*
 * Five command choices, Attack through Wait, with default sequential values.
 */
namespace PixelStarships
{
    public enum AdventureCommandTypes
    {
        Attack,
        Defend,
        Charge,
        Item,
        Wait
    }
}
