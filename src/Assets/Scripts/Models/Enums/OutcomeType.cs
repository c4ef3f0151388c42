/*
 * Three battle results: either side winning, or an escape outcome.
 */
namespace PixelStarships
{
    public enum OutcomeType
    {
        AttackerWon,
        DefenderWon,
        Escaped
    }
}
