/*
 * Stat an item enhances, None first; ItemDesign stores one per design.
 */
namespace PixelStarships
{
    public enum EnhancementType
    {
        None,
        Hp,
        Attack,
        Pilot,
        Repair,
        Weapon,
        Shield,
        Engine,
        Stamina,
        Ability,
        FireResistance
    }
}
