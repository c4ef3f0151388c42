using System;
using System.Collections.Generic;

namespace PixelStarships
{
    public class Character
    {
        private const int DonationHours = 24;

        public int CharacterId;
        public string CharacterName;
        public int CharacterDesignId;
        public int Level = 1;
        public int RoomId;
        public int ShipId;
        public int OwnerShipId;
        public int TrainingDesignId;
        public DateTime TrainingEndDate;
        public DateTime AvailableDate;
        public DateTime DeploymentDate;
        public Ship ship;
        private List<CharacterPart> characterParts;

        public List<CharacterPart> parts
        {
            get
            {
                if (characterParts == null || characterParts.Count == 0)
                    InitializeCharacter();
                return characterParts;
            }
            set { characterParts = value; }
        }

        public CharacterDesign CharacterDesign
        {
            get { return SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(CharacterDesignId); }
        }

        public Sprite ProfileSprite
        {
            get { return CharacterDesign != null ? CharacterDesign.ProfileSprite : null; }
        }

        public bool IsAvailable
        {
            get { return AvailableDate <= Singleton<SharedManager>.Instance.CurrentTime(); }
        }

        public DateTime DonationEndDate
        {
            get { return DeploymentDate.AddHours(DonationHours); }
        }

        public bool IsDonated
        {
            get { return DeploymentDate != default(DateTime) && DonationEndDate > Singleton<SharedManager>.Instance.CurrentTime(); }
        }

        public bool CanLevelUp
        {
            get
            {
                var legendary = CharacterDesign != null && CharacterDesign.Rarity == Rarity.Legendary;
                var levels = Enum.GetValues(legendary ? typeof(LegendaryCharacterLevelUpGasCost) : typeof(CharacterLevelUpGasCost)).Length;
                return Level < levels - 1;
            }
        }

        public CharacterStats currentStats
        {
            get
            {
                var design = CharacterDesign;
                if (design == null)
                    return new CharacterStats();
                var scale = 1 + (Math.Max(1, Level) - 1) * 0.1;
                return new CharacterStats
                {
                    HP = design.Hp * scale,
                    ATK = design.Attack * scale,
                    RPR = design.Repair * scale,
                    ABL = design.Ability * scale,
                    STA = design.Stamina * scale,
                    PLT = design.Pilot * scale,
                    SHL = design.Shield * scale,
                    ENG = design.Engine * scale,
                    WPN = design.Weapon * scale
                };
            }
        }

        public void InitializeCharacter()
        {
            var design = CharacterDesign;
            characterParts = design != null ? new List<CharacterPart>(design.CharacterParts) : new List<CharacterPart>();
        }
    }
}
