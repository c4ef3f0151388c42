/*
 * Chat menu tabs; unlike ChatChannel it has Friends instead of Private.
 */
namespace PixelStarships
{
    public enum ChatMenuTab
    {
        Public,
        Alliance,
        Market,
        Friends,
        Inbox
    }
}
