/*
 * Minimal record carrying only a condition type id, nothing more.
 */
namespace PixelStarships
{
    public class ConditionType
    {
        public int ConditionTypeId;
    }
}
