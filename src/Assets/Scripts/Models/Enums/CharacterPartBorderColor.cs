/*
 * Three border colours, Green as the zero value, for character parts.
 */
namespace PixelStarships
{
    public enum CharacterPartBorderColor
    {
        Green,
        Red,
        Yellow
    }
}
