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
            Button closeButton = button != null ? button.GetComponent<Button>() : null;
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(ClosePopup);
            }
        }

        public void ClosePopup()
        {
            gameObject.SetActive(false);
            Action action = closeAction;
            closeAction = null;
            if (action != null)
            {
                action();
            }
        }
    }
}
