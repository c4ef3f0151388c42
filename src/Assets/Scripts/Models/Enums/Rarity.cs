/*
 * Crew rarities valued 0 to 6; Character treats Legendary specially.
 */
namespace PixelStarships
{
    public enum Rarity
    {
        Common = 0,
        Elite = 1,
        Unique = 2,
        Epic = 3,
        Hero = 4,
        Special = 5,
        Legendary = 6
    }
}
