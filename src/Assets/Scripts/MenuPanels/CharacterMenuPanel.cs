using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CharacterMenuPanel : DialogPanel
    {
        public GameObject selectedCrew;
        public Text nameText;

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = selectedCrew.GetComponent<CharacterEntity>().Character.CharacterName;
        }
    }
}
