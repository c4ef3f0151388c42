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
    }
}
