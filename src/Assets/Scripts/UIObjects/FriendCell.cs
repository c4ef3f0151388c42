/*
 * Sets up one cell in a friends list for one of four layouts chosen by cellType: Facebook invite
 * or login, add friends, group chat, or a single friend. UpdateUI turns the username, trophy
 * count, trophy icon and centre text on or off for each layout. It also picks the cell's
 * background sprite through StableSpriteRenderScript. Only the friend layout reads friendModel, so
 * the other three can be used without one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class FriendCell : MonoBehaviour
    {
        [HeaderAttribute("<|| General Cell UI ||>")]
        public Text cellUsernameText;
        public Text cellTrophyCountText;
        public GameObject cellTrophyIcon;
        public Text cellCenterText;
        
        /// <summary>
        /// Set by the code that creates the cell, before UpdateUI is called; hidden from the
        /// Inspector.
        /// </summary>
        [HideInInspector]
        public Friend friendModel;
        [HideInInspector]
        public FriendCellType cellType;

        // Use this for initialization
        void Start()
        {
        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// Each branch sets all four visibility flags, so calling it again after changing cellType
        /// fully switches the layout.
        /// </summary>
        public void UpdateUI()
        {
            if (cellType == FriendCellType.FacebookInvite)
            {
                cellUsernameText.gameObject.SetActive(false);
                cellTrophyCountText.gameObject.SetActive(false);
                // The invite layout reuses the trophy icon slot to show the Facebook login icon
                // set below.
                cellTrophyIcon.gameObject.SetActive(true);
                cellCenterText.gameObject.SetActive(true);

                // The caption depends on the Facebook login state at the time of the call;
                // UpdateUI must run again to pick up a later login.
                if (SingletonManager<FacebookManager>.Instance.isLoggedIn)
                {
                    cellCenterText.text = "Invite Friends";
                }
                else
                {
                    cellCenterText.text = "Facebook Login";
                }

                GetComponent<StableSpriteRenderScript>().SetSpriteKey("OptionFcebookBox");
                cellTrophyIcon.GetComponent<StableSpriteRenderScript>().SetSpriteKey("LoginFacebookIcon");
            }
            else if (cellType == FriendCellType.AddFriend)
            {
                cellUsernameText.gameObject.SetActive(false);
                cellTrophyCountText.gameObject.SetActive(false);
                cellTrophyIcon.gameObject.SetActive(false);
                cellCenterText.gameObject.SetActive(true);
                
                cellCenterText.text = "+ Add Friends";
                GetComponent<StableSpriteRenderScript>().SetSpriteKey("AddFriendButton");
            }
            else if (cellType == FriendCellType.GroupChat)
            {
                cellUsernameText.gameObject.SetActive(false);
                cellTrophyCountText.gameObject.SetActive(false);
                cellTrophyIcon.gameObject.SetActive(false);
                cellCenterText.gameObject.SetActive(true);

                cellCenterText.text = "Group";
                GetComponent<StableSpriteRenderScript>().SetSpriteKey("pveMissionDialog", false, Image.Type.Sliced);
            }
            else
            {
                cellUsernameText.gameObject.SetActive(true);
                cellTrophyCountText.gameObject.SetActive(true);
                cellTrophyIcon.gameObject.SetActive(true);
                cellCenterText.gameObject.SetActive(false);
                
                cellUsernameText.text = friendModel.Name;
                cellTrophyCountText.text = friendModel.FriendTrophy.ToString();

                // Friends of the approval type get the add-friend background; all other friends
                // get the sliced dialog frame.
                if (friendModel.FriendType == FriendType.FriendTypeApproval)
                {
                    GetComponent<StableSpriteRenderScript>().SetSpriteKey("AddFriendButton");
                }
                else
                {
                    GetComponent<StableSpriteRenderScript>().SetSpriteKey("pveMissionDialog", false, Image.Type.Sliced);
                }
            }
        }
    }
}
