/*
 * Progress state of a Research record: none, in progress, completed.
 */
namespace PixelStarships
{
    public enum ResearchState
    {
        None,
        Researching,
        Completed
    }
}
