using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class RoomMenuPanel : DialogPanel
    {
        public GameObject selectedRoom;
        public Text nameText;

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = selectedRoom.GetComponent<RoomEntity>().room.RoomDesign.RoomName;
        }
    }
}
