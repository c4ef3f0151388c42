/*
 * Inspector references for a small crew profile: a portrait, the Character shown, and texts for
 * its name, level and each of the nine stats.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CrewMiniProfilePanel : MonoBehaviour
    {
        public GameObject portrait;
        public Character character;
        public Text nameText;
        public Text levelText;
        public Text hpText;
        public Text atkText;
        public Text rprText;
        public Text ablText;
        public Text staText;
        public Text pltText;
        public Text shlText;
        public Text engText;
        public Text wpnText;
    }
}
