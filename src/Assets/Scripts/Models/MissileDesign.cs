/*
 * Missile design: damage against systems, hull and characters, EMP and fire lengths, and three
 * animation ids. Each animation property resolves its id through AnimationManager on every read,
 * so a changed id takes effect on the next read.
 */
namespace PixelStarships
{
    public class MissileDesign
    {
        public int MissileDesignId;
        public double SystemDamage;
        public double HullDamage;
        public double CharacterDamage;
        public int EMPLength;
        public int FireLength;
        public int LaunchAnimationId;
        public int AnimationId;
        public int HitAnimationId;

        public Animation LaunchAnimation
        {
            get { return SingletonManager<AnimationManager>.Instance.GetAnimationByID(LaunchAnimationId); }
        }

        public Animation Animation
        {
            get { return SingletonManager<AnimationManager>.Instance.GetAnimationByID(AnimationId); }
        }

        public Animation HitAnimation
        {
            get { return SingletonManager<AnimationManager>.Instance.GetAnimationByID(HitAnimationId); }
        }
    }
}
