/*
 * Links a character to a condition type and an action type by id.
 */
namespace PixelStarships
{
    public class CharacterAction
    {
        public int CharacterId;
        public int ConditionTypeId;
        public int ActionTypeId;
    }
}
