/*
 * Crew member record: stored ids and dates plus values derived on every read from its
 * CharacterDesign, found by id through CharacterManager. Availability and donation compare dates
 * with SharedManager's CurrentTime; stats scale the design's base values by level; parts are
 * copied from the design lazily.
 */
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
                // An empty list counts as uninitialised too, so a design with no parts is
                // re-copied on every read.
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
            // A default DeploymentDate means never deployed; otherwise donated until 24 hours
            // after deployment.
            get { return DeploymentDate != default(DateTime) && DonationEndDate > Singleton<SharedManager>.Instance.CurrentTime(); }
        }

        public bool CanLevelUp
        {
            get
            {
                var legendary = CharacterDesign != null && CharacterDesign.Rarity == Rarity.Legendary;
                // The cap is the member count of the gas cost enum for this rarity: with N
                // members, a character below level N - 1 can still level up.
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
                // Level 1 gives scale 10, the base stats; level 10 gives 19, so x1.9. Levels below
                // 1 clamp to 1.
                var scale = 9 + Math.Max(1, Level); // tenths: 3 * 14 / 10 gives 4.2 where 3 * 1.4 gives 4.199999999999999
                return new CharacterStats
                {
                    HP = design.Hp * scale / 10,
                    ATK = design.Attack * scale / 10,
                    RPR = design.Repair * scale / 10,
                    ABL = design.Ability * scale / 10,
                    STA = design.Stamina * scale / 10,
                    PLT = design.Pilot * scale / 10,
                    SHL = design.Shield * scale / 10,
                    ENG = design.Engine * scale / 10,
                    WPN = design.Weapon * scale / 10
                };
            }
        }

        public void InitializeCharacter()
        {
            var design = CharacterDesign;
            // Copies into a new list, so adding or removing parts here leaves the design's own
            // list unchanged.
            characterParts = design != null ? new List<CharacterPart>(design.CharacterParts) : new List<CharacterPart>();
        }
    }
}
