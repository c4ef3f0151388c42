/*
 * A menu panel whose overridable OpenMenu shows it. Subclasses call this base first and then fill
 * in their content.
 */
namespace PixelStarships
{
    public class DialogPanel : MenuPanel
    {
        public virtual void OpenMenu()
        {
            ShowMenu();
        }
    }
}
