/*
 * Dialog announcing a purchased crew member by name. Its show button first downloads the files the
 * character's design needs, then passes the character to uiManager.CrewDownloaded.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CrewPurchasePanel : DialogPanel
    {
        public Character purchasedCharacter;
        public Text nameText;
        public Button showButton;

        protected override void Awake()
        {
            base.Awake();
            // purchasedCharacter is read when the button is clicked, so it must be set before
            // then, not only before Awake.
            showButton.onClick.AddListener(() => uiManager.StartDownloadAssets(SingletonManager<CharacterManager>.Instance.GetRequiredFileIDStackForCharacterDesign(purchasedCharacter.CharacterDesign), () => uiManager.CrewDownloaded(purchasedCharacter)));
        }

        public override void OpenMenu()
        {
            base.OpenMenu();
            nameText.text = purchasedCharacter.CharacterName;
        }
    }
}
