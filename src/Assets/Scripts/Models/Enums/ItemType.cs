/*
 * Item categories; Ship treats Mineral and Gas as resources, not stored items.
 */
namespace PixelStarships
{
    public enum ItemType
    {
        None,
        Mineral,
        Gas,
        Equipment,
        Missile,
        Craft
    }
}
