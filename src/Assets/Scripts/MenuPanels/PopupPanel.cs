/*
 * References for a popup's icon, title, message and button. The button asks MainSceneUIManager to
 * hide the popup panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class PopupPanel : MonoBehaviour
    {
        public GameObject icon;
        public Text title;
        public Text message;
        public GameObject button;
        public Action closeAction;

        private void Awake()
        {
            button.GetComponent<Button>().onClick.AddListener(() => TempSingleton<MainSceneUIManager>.Instance.HidePopupPanel());
        }
    }
}
