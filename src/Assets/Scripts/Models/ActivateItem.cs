/*
 * Record holding a single string field named result, with no behaviour.
 */
namespace PixelStarships
{
    public class ActivateItem
    {
        public string result;
    }
}
