/*
 * Sale kinds, also used by Setting for its limited catalog type.
 */
namespace PixelStarships
{
    public enum SaleType
    {
        None,
        Room,
        Character
    }
}
