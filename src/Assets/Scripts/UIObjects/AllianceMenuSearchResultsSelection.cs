/*
 * One row in the alliance search results. Pressing join turns off input on the alliance panel and
 * shows the loading panel. It then asks AllianceManager to join this row's alliance, with the
 * panel's AllianceJoined as the callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class AllianceMenuSearchResultsSelection : MonoBehaviour
    {
        public Alliance alliance;
        public Text allianceNameText;
        public GameObject allianceIcon;
        public Text membersText;
        public Text trophyText;

        public void JoinButtonPressed()
        {
            AllianceMenuPanel panel = AllianceMenuPanel.GetGameObject().GetComponent<AllianceMenuPanel>();
            panel.GetComponent<CanvasGroup>().interactable = false;
            TempSingleton<MainSceneUIManager>.Instance.loadingPanel.SetActive(true);
            SingletonManager<AllianceManager>.Instance.JoinAlliance(alliance.AllianceId, panel.AllianceJoined);
        }
    }
}
