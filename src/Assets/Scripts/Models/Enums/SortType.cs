/*
 * Sort keys: level, then the nine stats CharacterStats holds.
 */
namespace PixelStarships
{
    public enum SortType
    {
        LVL,
        HP,
        ATK,
        RPR,
        ABL,
        STA,
        PLT,
        SHL,
        ENG,
        WPN
    }
}
