/*
 * One row in the alliance member list. Its settings button stores the row's user in the static
 * AllianceMenuPanel.selectedMember and then opens the member options panel, in that order, so the
 * selection is set before the panel opens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class AllianceMenuMembersSelection : MonoBehaviour
    {
        public User user;
        public Text indexText;
        public Text playerNameText;
        public Text playerRoleText;
        public GameObject playerLogoIcon;
        public Text crewDonatedText;
        public Text crewReceivedText;
        public Text trophyText;
        public GameObject settingsButton;

        public void SettingsButtonPressed()
        {
            AllianceMenuPanel.selectedMember = user;
            AllianceMenuPanel.GetGameObject().GetComponent<AllianceMenuPanel>().OpenMembersOptionsPanel();
        }
    }
}
