/*
 * Friend chat cell that runs an empty activity hook, then the standard ChatCell rendering.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    //Doesn't do anything atm
    public class FriendChatCell : ChatCell
    {
        public override void UpdateUI()
        {
            CheckMessageActivity();
            base.UpdateUI();
        }

        void CheckMessageActivity()
        {

        }
    }
}
