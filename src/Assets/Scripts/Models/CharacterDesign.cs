/*
 * Crew design record: rarity, sprite and sound ids, nine base stats as doubles that
 * Character.currentStats scales by level, and a part list Character copies when it first needs
 * one.
 */
using System.Collections.Generic;

namespace PixelStarships
{
    public class CharacterDesign
    {
        public int CharacterDesignId;
        public string CharacterDesignName;
        public Rarity Rarity;
        public int ProfileSpriteId;
        public int TapSoundFileId;
        public int ActionSoundFileId;
        public double Hp;
        public double Attack;
        public double Repair;
        public double Ability;
        public double Stamina;
        public double Pilot;
        public double Shield;
        public double Engine;
        public double Weapon;
        public List<CharacterPart> CharacterParts = new List<CharacterPart>();

        public Sprite ProfileSprite
        {
            get { return SingletonManager<SpriteManager>.Instance.GetSpriteById(ProfileSpriteId); }
        }
    }
}
