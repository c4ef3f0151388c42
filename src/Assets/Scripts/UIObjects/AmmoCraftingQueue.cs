using System;
using UnityEngine;

namespace PixelStarships
{
    public class AmmoCraftingQueue : MonoBehaviour
    {
        public Room room;
        public Action finishAction;

        public void UpdateBar()
        {
            throw new System.NotImplementedException("[Crafting]");
        }

        public void UpdateUI()
        {
            throw new System.NotImplementedException("[Crafting]");
        }
    }
}
