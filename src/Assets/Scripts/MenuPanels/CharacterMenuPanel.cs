/*
 * Dialog for the selected crew member that shows its name and level. Its level-up button calls
 * uiManager.UpgradeCharacter and passes CloseMenu as the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CharacterMenuPanel : DialogPanel
    {
        public GameObject selectedCrew;
        public Text nameText;
        public Text levelText;
        public Button levelUpButton;

        protected override void Awake()
        {
            base.Awake();
            levelUpButton.onClick.AddListener(() => uiManager.UpgradeCharacter(CloseMenu));
        }

        public override void OpenMenu()
        {
            base.OpenMenu();
            Character character = selectedCrew.GetComponent<CharacterEntity>().Character;
            nameText.text = character.CharacterName;
            levelText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Level") + " " + character.Level;
            // The level-up button appears only if the character can level up, is not donated, and
            // belongs to the player's own ship.
            levelUpButton.gameObject.SetActive(character.CanLevelUp && !character.IsDonated && character.OwnerShipId == gameManager.playerShipEntity.ship.ShipId);
        }
    }
}
