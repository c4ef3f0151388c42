using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CrewPurchasePanel : DialogPanel
    {
        public Character purchasedCharacter;
        public Text nameText;

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = purchasedCharacter.CharacterName;
        }
    }
}
