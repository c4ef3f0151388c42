/*
 * Minimal record carrying only an action type id, nothing more.
 */
namespace PixelStarships
{
    public class ActionType
    {
        public int ActionTypeId;
    }
}
