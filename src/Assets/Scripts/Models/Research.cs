/*
 * A user's research and its state; the design resolves through ResearchManager by id on each read.
 */
namespace PixelStarships
{
    public class Research
    {
        public int ResearchId;
        public int UserId;
        public int ResearchDesignId;
        public ResearchState ResearchState;

        public ResearchDesign ResearchDesign
        {
            get { return SingletonManager<ResearchManager>.Instance.GetResearchDesignById(ResearchDesignId); }
        }
    }
}
