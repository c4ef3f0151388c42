/*
 * Research design kinds stored on ResearchDesign: None or CrewLevelUpCost.
 */
namespace PixelStarships
{
    public enum ResearchDesignType
    {
        None,
        CrewLevelUpCost
    }
}
