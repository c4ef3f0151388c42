using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ScratchBoxGenerator : MonoBehaviour
    {
        public GameObject itemIcon;
        public Text itemText;
        public bool revealed;

        public void AutoScratch()
        {
            throw new System.NotImplementedException("[Inspect]");
        }

        public void AnimateShineEffect()
        {
            throw new System.NotImplementedException("[Inspect]");
        }
    }
}
