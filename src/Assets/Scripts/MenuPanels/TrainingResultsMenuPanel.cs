/*
 * Dialog panel that, after the base panel opens, writes the character's name and the training's
 * name into two labels, using an empty string when no training design is set.
 */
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
        public Text trainingText;

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = characterEntity.Character.CharacterName;
            trainingText.text = trainingDesign != null ? trainingDesign.TrainingName : string.Empty;
        }
    }
}
