/*
 * Nine stat values as doubles, filled by Character.currentStats and zero by default.
 */
namespace PixelStarships
{
    public class CharacterStats
    {
        public double HP;
        public double ATK;
        public double RPR;
        public double ABL;
        public double STA;
        public double PLT;
        public double SHL;
        public double ENG;
        public double WPN;
    }
}
