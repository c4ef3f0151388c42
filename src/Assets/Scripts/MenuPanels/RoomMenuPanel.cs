/*
 * Dialog for the selected room that shows its name and upgrade cost. The upgrade button calls
 * uiManager.UpgradeRoom and passes CloseMenu as the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class RoomMenuPanel : DialogPanel
    {
        public GameObject selectedRoom;
        public Text nameText;
        public Text upgradeCostText;
        public Button upgradeButton;

        protected override void Awake()
        {
            base.Awake();
            upgradeButton.onClick.AddListener(UpgradeButtonClicked);
        }

        public override void OpenMenu()
        {
            base.OpenMenu();
            Room room = selectedRoom.GetComponent<RoomEntity>().room;
            RoomDesign upgrade = room.RoomDesign.UpgradedRoomDesign;
            LocalizationManager localizationManager = SingletonManager<LocalizationManager>.Instance;
            nameText.text = room.RoomDesign.RoomName;
            // The button shows only when an upgraded design exists and the room's status is
            // Normal, so it is hidden during an upgrade.
            upgradeButton.gameObject.SetActive(upgrade != null && room.RoomStatus == RoomStatus.Normal);
            // No upgrade gives an empty cost. A gas cost above zero gives, for example, "400
            // Minerals, 50 Gas". Otherwise only the minerals are shown, as in "400 Minerals". The
            // unit words are localized.
            upgradeCostText.text = upgrade == null ? string.Empty : upgrade.GasCost > 0 ?
                string.Format("{0} {1}, {2} {3}", upgrade.MineralCost, localizationManager.GetLocalizedText("Minerals"), upgrade.GasCost, localizationManager.GetLocalizedText("Gas")) :
                string.Format("{0} {1}", upgrade.MineralCost, localizationManager.GetLocalizedText("Minerals"));
        }

        public void UpgradeButtonClicked()
        {
            uiManager.UpgradeRoom(CloseMenu);
        }
    }
}
