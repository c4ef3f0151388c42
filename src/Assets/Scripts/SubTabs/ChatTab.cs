/*
 * Base component holding the chat list, cell prefab, text field and send button references used by
 * both chat tabs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ChatTab : MonoBehaviour
    {
        [Header("<|| General Tab UI ||>")]
        public GameObject chatListPrefab;
        public GameObject chatCellPrefab;
        public GameObject chatTextFieldPrefab;
        public GameObject chatSendButtonPrefab;

        private void Start()
        {
        }
    }
}
