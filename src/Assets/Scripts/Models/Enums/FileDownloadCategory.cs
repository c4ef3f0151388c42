/*
 * Scene groupings for downloaded files; each File record carries one.
 */
namespace PixelStarships
{
    public enum FileDownloadCategory
    {
        NewGame,
        MainScene,
        BattleScene,
        ScratchyScene
    }
}
