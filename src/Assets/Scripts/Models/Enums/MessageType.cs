/*
 * Message categories stored on Message, Public as the zero value.
 */
namespace PixelStarships
{
    public enum MessageType
    {
        Public,
        Alliance,
        Private,
        Market,
        System,
        Battle
    }
}
