/*
 * Research design record with its type and one integer argument.
 */
namespace PixelStarships
{
    public class ResearchDesign
    {
        public int ResearchDesignId;
        public ResearchDesignType ResearchDesignType;
        public int Argument;
    }
}
