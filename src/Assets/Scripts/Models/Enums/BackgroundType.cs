/*
 * Where a background applies: ship, battle or both; Background stores it.
 */
namespace PixelStarships
{
    public enum BackgroundType
    {
        Ship,
        Battle,
        Both
    }
}
