/*
 * A small pop-up panel for one public chat message, with friend, block, report and view-ship
 * actions. PublicChatTab calls CellClickedWithMessage when a cell is clicked and HideControlPanel
 * on drags, scrolls and clicks on your own messages. The panel's state is held in its CanvasGroup
 * alpha. At 0 it is hidden and may open; at 1 it is open and a click closes it; any value in
 * between means it is fading and clicks are ignored. currentSelectedMessage is shared by every
 * button handler and by the confirm callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class PublicChatCellControlPanel : MonoBehaviour
    {
        [HeaderAttribute("<|| Control Panel Buttons ||>")]
        public GameObject friendButton;
        public GameObject blockButton;
        public GameObject reportButton;
        public GameObject shipButton;

        [HeaderAttribute("<|| Control Panel Button Text ||>")]
        public Text friendButtonText;
        public Text blockButtonText;
        public Text reportButtonText;
        public Text shipButtonText;

        /// <summary>
        /// Set when the panel opens; every button handler and confirm callback reads the user id
        /// and name from it.
        /// </summary>
        Message currentSelectedMessage;

        // Use this for initialization
        void Start()
        {
            // Starts fully transparent and inactive, so the first CellClickedWithMessage sees
            // alpha 0 and opens the panel.
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            this.gameObject.SetActive(false);
        }

        public void CellClickedWithMessage(Message theMessage, Vector3 CellWorldSpacePos, Rect CellSize)
        {
            var canvasGroup = this.GetComponent<CanvasGroup>();

            // Clicks during a fade are ignored, and a click while the panel is fully open closes
            // it instead of moving it to another cell.
            if (canvasGroup.alpha < 1 && canvasGroup.alpha > 0) return;
            if (canvasGroup.alpha == 1)
            {
                HideControlPanel();
                return;
            }
            this.gameObject.SetActive(true);

            currentSelectedMessage = theMessage;
            UpdatePanelUI();

            // The right limit is the UI x position from GetUIPositionX(100), less half the cell
            // width. The panel's position is the cell's right edge, less the panel width, less 20.
            // For example, with a cell at x 300, 400 wide, and a 150 wide panel, the position is
            // 300 + 200 - 150 - 20 = 330, lowered to the limit if it is larger.
            var rightEdgePos = Singleton<SharedManager>.Instance.GetUIPositionX(100) - CellSize.width / 2;
            var leftEdgePos = CellWorldSpacePos.x + CellSize.width / 2 - this.GetComponent<RectTransform>().rect.width - 20;
            if (leftEdgePos > rightEdgePos)
            {
                leftEdgePos = rightEdgePos;
            }
            // Only x is computed; y follows the clicked cell and z is kept.
            this.transform.position = new Vector3(leftEdgePos, CellWorldSpacePos.y, this.transform.position.z);

            Singleton<SharedManager>.Instance.FadePanel(this.gameObject, 1f);
        }

        /// <summary>
        /// Refreshes the friend and block button labels from UserManager's current state; called on
        /// open and after a block change.
        /// </summary>
        private void UpdatePanelUI()
        {
            if (SingletonManager<UserManager>.Instance.IsCurrentUserFriendsWithUser(currentSelectedMessage.UserId))
            {
                friendButtonText.text = "Already Friends";
                friendButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                friendButtonText.text = "Add Friend";
                friendButton.GetComponent<Button>().interactable = true;
            }

            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(currentSelectedMessage.UserId))
            {
                blockButtonText.text = "UnBlock";
            }
            else
            {
                blockButtonText.text = "Block";
            }
        }

        /// <summary>
        /// Fades only if the object is active, so calls made while the panel is closed do nothing.
        /// </summary>
        public void HideControlPanel()
        {
            if (this.gameObject.activeSelf)
            {
                Singleton<SharedManager>.Instance.FadePanel(this.gameObject, 0f);
            }
        }

        /// <summary>
        /// Does nothing for your own messages. A friend is removed only after confirmation, while a
        /// new request is sent at once and the button shows Added.
        /// </summary>
        public void FriendButtonPressed()
        {
            if (SingletonManager<UserManager>.Instance.user.Id != currentSelectedMessage.UserId)
            {
                if (SingletonManager<UserManager>.Instance.IsCurrentUserFriendsWithUser(currentSelectedMessage.UserId))
                {
                    // The callback reads currentSelectedMessage when the dialog is answered, not
                    // when it opened.
                    TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel("Remove Friend", "Are you sure you want to remove " + currentSelectedMessage.UserName + " as a friend?",
                        (bool okClicked) =>
                        {
                            if (okClicked)
                            {
                                SingletonManager<UserManager>.Instance.RemoveFriend(currentSelectedMessage.UserId);
                            }
                        },
                        "Yes", "No");
                }
                else
                {
                    // The button is disabled before the request is sent, so a second press cannot
                    // send a duplicate request.
                    friendButtonText.text = "Added";
                    friendButton.GetComponent<Button>().interactable = false;
                    SingletonManager<UserManager>.Instance.AddFriend(currentSelectedMessage.UserId);
                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel("Friend Request Sent", "A friend request has been sent to " + currentSelectedMessage.UserName);
                }
            }
        }

        /// <summary>
        /// Both directions ask for confirmation first, then update the blocked list and refresh the
        /// labels.
        /// </summary>
        public void BlockButtonPressed()
        {
            if (SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(currentSelectedMessage.UserId))
            {
                //Ask user to remove blockagain before unblock to prevent wrong clicking.
                TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel("UnBlock " + currentSelectedMessage.UserName + "?", "Are you sure you want to unblock " + currentSelectedMessage.UserName + "?",
                    (bool okClicked) =>
                    {
                        if (okClicked)
                        {
                            SingletonManager<UserManager>.Instance.blockedUsers.RemoveBlockedUser(currentSelectedMessage.UserId);
                            UpdatePanelUI();
                        }
                    },
                    "Yes", "No");
            }
            else
            {
                //Ask if the user really wants to block
                TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel("Block " + currentSelectedMessage.UserName + "?", "Are you sure you want to block " + currentSelectedMessage.UserName + "?",
                    (bool okClicked) =>
                    {
                        if (okClicked)
                        {
                            SingletonManager<UserManager>.Instance.blockedUsers.AddBlockedUser(currentSelectedMessage.UserId);
                            UpdatePanelUI();
                        }
                    },
                    "Yes", "No");
            }
        }

        /// <summary>
        /// Asks for confirmation, then reports the user.
        /// </summary>
        public void ReportButtonPressed()
        {
            //Ask if the user really wants to report.
            TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel("Report " + currentSelectedMessage.UserName + "?", "Are you sure you want to report " + currentSelectedMessage.UserName + "?",
                (bool okClicked) =>
                {
                    if (okClicked)
                    {
                        SingletonManager<UserManager>.Instance.ReportUser(currentSelectedMessage.UserId);
                    }
                },
                "Yes", "No");
        }

        /// <summary>
        /// The inspect scene reads the user id from a static field, so it must be set before the
        /// scene change.
        /// </summary>
        public void ViewShipButtonPressed()
        {
            InspectSceneController.inspectedUserId = currentSelectedMessage.UserId;
            TempSingleton<MainSceneUIManager>.Instance.GoToScene("InspectScene");
        }
    }
}
