namespace PixelStarships
{
    public class CharacterAction
    {
        public int CharacterActionId;
        public int CharacterId;
        public int ConditionTypeId;
        public int ActionTypeId;
    }
}
