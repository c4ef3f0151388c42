/*
 * Holds a ship design's numeric data and sprite ids, and turns each id into a Sprite through the
 * shared SpriteManager on every property read. No sprite is cached here. Each getter call goes
 * back to the manager, so a sprite that is loaded or replaced there later shows up on the next
 * read.
 */
namespace PixelStarships
{
    public class ShipDesign
    {
        public int ShipDesignId;
        public string ShipDesignName;
        public int ShipLevel;
        public int RaceId;
        public bool AllowInteracial;
        public int RequiredResearchDesignId;
        public int Rows;
        public int Columns;
        public int MineralCost;
        public int UpgradeTime;
        public int DoorFrameLeftSpriteId;
        public int DoorFrameRightSpriteId;
        public int ExteriorSpriteId;
        public int InteriorSpriteId;
        public int LiftSpriteId;
        public int LogoSpriteId;
        public int RoomFrameSpriteId;
        public int ThrustParticleSpriteId;

        /// <summary>
        /// Each sprite property below is a read-only view of the matching id field. Changing the id
        /// field changes what the property returns.
        /// </summary>
        public Sprite DoorFrameLeftSprite
        {
            get { return GetSprite(DoorFrameLeftSpriteId); }
        }

        public Sprite DoorFrameRightSprite
        {
            get { return GetSprite(DoorFrameRightSpriteId); }
        }

        public Sprite ExteriorSprite
        {
            get { return GetSprite(ExteriorSpriteId); }
        }

        public Sprite InteriorSprite
        {
            get { return GetSprite(InteriorSpriteId); }
        }

        public Sprite LiftSprite
        {
            get { return GetSprite(LiftSpriteId); }
        }

        public Sprite LogoSprite
        {
            get { return GetSprite(LogoSpriteId); }
        }

        public Sprite RoomFrameSprite
        {
            get { return GetSprite(RoomFrameSpriteId); }
        }

        public Sprite ThrustParticleSprite
        {
            get { return GetSprite(ThrustParticleSpriteId); }
        }

        /// <summary>
        /// All eight sprite getters use this one lookup, so a change to how ids resolve belongs
        /// here.
        /// </summary>
        private static Sprite GetSprite(int spriteId)
        {
            return SingletonManager<SpriteManager>.Instance.GetSpriteById(spriteId);
        }
    }
}
