namespace PixelStarships
{
    public class League
    {
        public int LeagueId;
        public string LeagueName;
        public int MinTrophy;
        public int MaxTrophy;
        public int BackgroundSpriteId;
    }
}
