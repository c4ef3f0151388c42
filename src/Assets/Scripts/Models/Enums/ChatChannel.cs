/*
 * Five chat channels, Public first as the default zero value.
 */
namespace PixelStarships
{
    public enum ChatChannel
    {
        Public,
        Alliance,
        Private,
        Market,
        Inbox
    }
}
