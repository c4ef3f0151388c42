/*
 * Holds the room, character and module menu panels, with their buttons, icons and texts, as scene
 * references. It has no methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class SelectionMenu : MonoBehaviour
    {
        public GameObject roomMenuPanel;
        public GameObject characterMenuPanel;
        public GameObject moduleMenuPanel;
        public GameObject moduleProfileButton;
        public GameObject moduleRemoveButton;
        public GameObject characterProfileButton;
        public GameObject characterRemoveButton;
        public GameObject characterAIButton;
        public GameObject characterTrainButton;
        public GameObject characterRushButton;
        public GameObject characterProfileIcon;
        public Text characterProfileText;
        public GameObject characterRushIcon;
        public Text characterRushText;
    }
}
