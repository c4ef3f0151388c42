namespace PixelStarships
{
    public class ResearchDesign
    {
        public int ResearchDesignId;
        public string ResearchName;
        public ResearchDesignType ResearchDesignType;
        public int Argument;
    }
}
