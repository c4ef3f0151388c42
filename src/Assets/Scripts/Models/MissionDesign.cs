namespace PixelStarships
{
    public class MissionDesign
    {
        public int MissionDesignId;
        public string MissionTitle;
        public string MissionDescription;
    }
}
