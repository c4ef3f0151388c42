/*
 * Shows one user search result with an Add button. Pressing it sends a friend request through
 * UserManager and immediately redraws the cell as added, without waiting for any response.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class FriendSearchCell : MonoBehaviour
    {
        [HideInInspector]
        public User userModel;

        public Text usernameText;
        public GameObject addButton;
        public Text addButtonText;

        /// <summary>
        /// friendAdded forces the "Added" state even before UserManager reports the friendship.
        /// </summary>
        public void UpdateUI(bool friendAdded = false)
        {
            usernameText.text = userModel.Name;
            Button aButton = addButton.GetComponent<Button>();
            if (userModel.Id == SingletonManager<UserManager>.Instance.user.Id)
            {
                // For the user's own row, this disables the Button component itself; interactable
                // is not changed.
                aButton.enabled = false;
            }
            if (SingletonManager<UserManager>.Instance.IsCurrentUserFriendsWithUser(userModel.Id) || friendAdded)
            {
                addButtonText.text = "Added";
                // Nothing in this class makes the button interactable again once it is set false.
                aButton.interactable = false;
            }
            else
            {
                addButtonText.text = "Add";
            }
        }

        public void AddButtonPressed()
        {
            SingletonManager<UserManager>.Instance.AddFriend(userModel.Id);
            UpdateUI(true);
        }
    }
}
