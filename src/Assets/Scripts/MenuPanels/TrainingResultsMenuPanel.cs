using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class TrainingResultsMenuPanel : DialogPanel
    {
        public static bool rushed;
        public CharacterEntity characterEntity;
        public TrainingDesign trainingDesign;
        public Text nameText;

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = characterEntity.Character.CharacterName;
        }
    }
}
