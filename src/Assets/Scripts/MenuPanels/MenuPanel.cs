/*
 * Base for main-scene menu panels. Awake caches the scene controller and UI manager. ShowMenu
 * activates the panel at normal scale and sets the static subMenuOpened flag. CloseMenu clears
 * that flag, hides the panel and destroys it through the overridable DestroyMenu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class MenuPanel : MonoBehaviour
    {
        public Text titleText;
        public GameObject mainBackground;
        public GameObject subBackground;
        protected MainSceneController gameManager;
        protected MainSceneUIManager uiManager;

        protected virtual void Awake()
        {
            gameManager = TempSingleton<MainSceneController>.Instance;
            uiManager = TempSingleton<MainSceneUIManager>.Instance;
        }

        public virtual void ShowMenu()
        {
            MainSceneController.subMenuOpened = true;
            gameObject.SetActive(true);
            transform.localScale = Vector3.one;
        }

        public void CloseMenu()
        {
            // One static flag serves all panels, so closing any panel clears it.
            MainSceneController.subMenuOpened = false;
            gameObject.SetActive(false);
            DestroyMenu();
        }

        public virtual void DestroyMenu()
        {
            Destroy(gameObject);
        }
    }
}
