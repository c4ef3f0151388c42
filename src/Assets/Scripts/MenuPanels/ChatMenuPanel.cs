/*
 * Builds and runs the chat window, which has five tabs: public, alliance, market, friends and
 * inbox. Only the first instance to wake up is kept. That instance styles and labels the tab
 * buttons, and it asks MessageManager to load each channel that still needs it. A second instance
 * does nothing in Awake and destroys itself when ShowMenu is called. Each Show*Panel method first
 * calls HideAllTabPanels, then turns on one panel and makes its button non-interactable. The
 * static currentTab records the last tab shown, so a later ShowMenu reopens that tab.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ChatMenuPanel : MenuPanel
    {
        #region Globals
        /// <summary>
        /// Each tab button is paired with a label below and a content panel in the next group; the
        /// Show*Panel methods rely on that pairing.
        /// </summary>
        [HeaderAttribute("<|| Tab Menu Buttons ||>")]
        public GameObject publicChatTabButton;
        public GameObject allianceChatTabButton;
        public GameObject marketChatTabButton;
        public GameObject friendsChatTabButton;
        public GameObject inboxChatTabButton;
        public Text publicChatTabButtonText;
        public Text allianceChatTabButtonText;
        public Text marketChatTabButtonText;
        public Text friendsChatTabButtonText;
        public Text inboxChatTabButtonText;
        [HeaderAttribute("<|| Chat Menu Panels ||>")]
        public GameObject publicChatPanel;
        public GameObject allianceChatPanel;
        public GameObject marketChatPanel;
        public GameObject friendsChatPanel;
        public GameObject inboxChatPanel;
        
        //Current Tab
        public static ChatMenuTab currentTab;

        //Singleton Object
        private static GameObject singletonObject;
        #endregion

        #region FunctionsAndMethods
        /// <summary>
        /// Only the first instance sets singletonObject and calls base.Awake; any later instance
        /// returns at once and is destroyed in ShowMenu.
        /// </summary>
        protected override void Awake()
        {
            if (singletonObject == null)
            {
                singletonObject = gameObject;
                base.Awake();

                // Gives all five tab buttons the same sliced frame sprite, so the tabs only differ
                // by the state set below.
                Singleton<SharedManager>.Instance.SetSpriteKey(publicChatTabButton, "chatTagFrame", false, Image.Type.Sliced);
                Singleton<SharedManager>.Instance.SetSpriteKey(allianceChatTabButton, "chatTagFrame", false, Image.Type.Sliced);
                Singleton<SharedManager>.Instance.SetSpriteKey(marketChatTabButton, "chatTagFrame", false, Image.Type.Sliced);
                Singleton<SharedManager>.Instance.SetSpriteKey(friendsChatTabButton, "chatTagFrame", false, Image.Type.Sliced);
                Singleton<SharedManager>.Instance.SetSpriteKey(inboxChatTabButton, "chatTagFrame", false, Image.Type.Sliced);

                // The active frame sprite is looked up once and passed for both sprite arguments
                // of every button, which shows the selected tab, whose button is made
                // non-interactable.
                Sprite activeSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("chatTagFrameActive");
                Singleton<SharedManager>.Instance.SetImageSpriteStates(publicChatTabButton.GetComponent<Button>(), activeSprite, activeSprite);
                Singleton<SharedManager>.Instance.SetImageSpriteStates(allianceChatTabButton.GetComponent<Button>(), activeSprite, activeSprite);
                Singleton<SharedManager>.Instance.SetImageSpriteStates(marketChatTabButton.GetComponent<Button>(), activeSprite, activeSprite);
                Singleton<SharedManager>.Instance.SetImageSpriteStates(friendsChatTabButton.GetComponent<Button>(), activeSprite, activeSprite);
                Singleton<SharedManager>.Instance.SetImageSpriteStates(inboxChatTabButton.GetComponent<Button>(), activeSprite, activeSprite);

                //Text
                titleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Chat");
                // Tab captions come from LocalizationManager, so changing a key here changes which
                // translation is shown.
                publicChatTabButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Public");
                allianceChatTabButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Alliance");
                marketChatTabButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Market");
                friendsChatTabButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Friends");
                inboxChatTabButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Inbox");

                //Refresh ChatList if hasn't connected to server already.
                if (SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Public))
                {
                    // Each channel is loaded only when shouldLoadMessagesForChatChannel says so,
                    // which avoids asking the server again each time this panel wakes.
                    SingletonManager<MessageManager>.Instance.listMessagesInChannelFromServer(SingletonManager<Configuration>.Instance.PublicChatChannel);
                }
                if (SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Alliance))
                {
                    SingletonManager<MessageManager>.Instance.listAllianceMessagesFromServer();
                }
                if (SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Private))
                {
                    // The private channel also asks for the friends list, with a null argument,
                    // before loading private messages.
                    SingletonManager<UserManager>.Instance.GetFriends(null);
                    SingletonManager<MessageManager>.Instance.listPrivateMessagesFromServer();
                }
                if (SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Market))
                {
                    SingletonManager<MessageManager>.Instance.listActiveMarketplaceMessagesFromServer();
                }
                if (SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Inbox))
                {
                    SingletonManager<MessageManager>.Instance.listSystemMessageFromServer();
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Only the kept instance opens; any other copy of this panel removes itself here instead
        /// of showing.
        /// </summary>
        override public void ShowMenu()
        {
            if (singletonObject == gameObject)
            {
                base.ShowMenu();

                // Reopens whichever tab was last recorded in currentTab; any value not listed
                // falls back to the public tab.
                switch (currentTab)
                {
                    case ChatMenuTab.Alliance:
                        ShowAlliancePanel();
                        break;
                    case ChatMenuTab.Market:
                        ShowMarketPanel();
                        break;
                    case ChatMenuTab.Friends:
                        ShowFriendsPanel();
                        break;
                    case ChatMenuTab.Inbox:
                        ShowInboxPanel();
                        break;
                   default:    
                        ShowPublicPanel();
                        break;
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
        #endregion

        #region SubMenu Tab Buttons
        /// <summary>
        /// Bound to the tab buttons with an int; the int is cast to ChatMenuTab, and any number not
        /// matching Alliance, Market, Friends or Inbox opens the public tab.
        /// </summary>
        public void TabClicked(int tab)
        {
            // The click sound plays even when the tab is already open.
            SingletonManager<SoundManager>.Instance.PlaySound("RoomSelection.wav", Vector3.zero);

            switch ((ChatMenuTab)tab)
            {
                case ChatMenuTab.Alliance:
                    ShowAlliancePanel();
                    break;
                case ChatMenuTab.Market:
                    ShowMarketPanel();
                    break;
                case ChatMenuTab.Friends:
                    ShowFriendsPanel();
                    break;
                case ChatMenuTab.Inbox:
                    ShowInboxPanel();
                    break;
                default:
                    ShowPublicPanel();
                    break;
            }
        }
        #endregion

        #region Special Panel Functions
        /// <summary>
        /// Each Show*Panel method follows the same order: hide everything, store the tab, turn on
        /// its panel, then disable its own button so it cannot be clicked again.
        /// </summary>
        public void ShowPublicPanel()
        {
            HideAllTabPanels();
            currentTab = ChatMenuTab.Public;
            publicChatPanel.SetActive(true);
            publicChatTabButton.GetComponent<Button>().interactable = false;
        }

        public void ShowAlliancePanel()
        {
            HideAllTabPanels();
            currentTab = ChatMenuTab.Alliance;
            allianceChatPanel.SetActive(true);
            allianceChatTabButton.GetComponent<Button>().interactable = false;
    }

        public void ShowMarketPanel()
        {
            HideAllTabPanels();
            currentTab = ChatMenuTab.Market;
            marketChatPanel.SetActive(true);
            marketChatTabButton.GetComponent<Button>().interactable = false;
        }

        public void ShowFriendsPanel()
        {
            HideAllTabPanels();
            currentTab = ChatMenuTab.Friends;
            friendsChatPanel.SetActive(true);
            friendsChatTabButton.GetComponent<Button>().interactable = false;
        }

        public void ShowInboxPanel()
        {
            HideAllTabPanels();
            currentTab = ChatMenuTab.Inbox;
            inboxChatPanel.SetActive(true);
            inboxChatTabButton.GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// Resets all five panels to hidden and all five buttons to interactable, so exactly one
        /// tab ends up active after a Show*Panel call.
        /// </summary>
        public void HideAllTabPanels()
        {
            publicChatPanel.SetActive(false);
            allianceChatPanel.SetActive(false);
            marketChatPanel.SetActive(false);
            friendsChatPanel.SetActive(false);
            inboxChatPanel.SetActive(false);

            publicChatTabButton.GetComponent<Button>().interactable = true;
            allianceChatTabButton.GetComponent<Button>().interactable = true;
            marketChatTabButton.GetComponent<Button>().interactable = true;
            friendsChatTabButton.GetComponent<Button>().interactable = true;
            inboxChatTabButton.GetComponent<Button>().interactable = true;
        }
        #endregion
    }
}
