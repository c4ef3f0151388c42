/*
 * Two time formatting choices: with a suffix or without one.
 */
namespace PixelStarships
{
    public enum TimeFormat
    {
        Suffix,
        NoSuffix
    }
}
