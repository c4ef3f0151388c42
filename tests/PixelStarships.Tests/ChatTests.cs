using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using StandInServer;

namespace PixelStarships.Tests
{
    public class ChatTests : GameTest
    {
        public ChatTests(ServerFixture server) : base(server)
        {
        }

        static MessageManager Messages => SingletonManager<MessageManager>.Instance;

        /// <summary>
        /// Reads the ChatCell of each direct child of the tab's list in child order, so index 0 is
        /// the oldest cell shown.
        /// </summary>
        static ChatCell[] Cells(ChatTab tab) => tab.chatListPrefab.transform.Cast<Transform>().Select(t => t.GetComponent<ChatCell>()).ToArray();

        static string[] OnChannel(string channel, int last = 50)
        {
            string[] all = OnServer("Messages").Elements().Where(m => (string)m.Attribute("Channel") == channel).Select(m => (string)m.Attribute("MessageString")).ToArray();
            // Keeps only the newest `last` messages. With 70 messages and last = 50, the first 20
            // are skipped. Math.Max keeps the skip at 0 when there are fewer messages.
            return all.Skip(Math.Max(0, all.Length - last)).ToArray();
        }

        /// <summary>
        /// Each tab sits directly under the object that carries its ChatMenuPanel.
        /// </summary>
        static ChatMenuPanel ChatMenu(ChatTab tab) => tab.transform.parent.GetComponent<ChatMenuPanel>();

        static void Send(ChatTab tab, string text)
        {
            // Setting the InputField text and then clicking send stands in for a user typing a
            // message.
            tab.chatTextFieldPrefab.GetComponent<InputField>().text = text;
            Click(tab.chatSendButtonPrefab);
        }

        [Fact]
        public void ChatMenuLoadsEveryChannelOnceShowsTheLabelsAndReopensTheLastTab()
        {
            StartToMainScene();
            ChatMenuPanel menu = ChatMenu(OpenChat<PublicChatTab>(ChatMenuTab.Public));
            // Waits until no channel still needs loading, which means opening the menu loaded
            // every channel.
            RunUntil(() => Enum.GetValues<ChatChannel>().All(c => !Messages.shouldLoadMessagesForChatChannel(c)));
            Assert.Equal(new[] { "Chat", "Public", "Alliance", "Market", "Friends", "Inbox" }, new[] { menu.titleText, menu.publicChatTabButtonText, menu.allianceChatTabButtonText,
                menu.marketChatTabButtonText, menu.friendsChatTabButtonText, menu.inboxChatTabButtonText }.Select(t => t.text));
            Assert.Equal(OnChannel("public"), Messages.publicMessageList.Select(m => m.MessageString));
            Assert.Equal(OnChannel("market"), Messages.marketMessageList.Select(m => m.MessageString));

            Click(menu.marketChatTabButton);
            Assert.True(menu.marketChatPanel.activeSelf);
            Assert.False(menu.publicChatPanel.activeSelf);
            Assert.False(menu.marketChatTabButton.GetComponent<Button>().interactable);
            // Clicking the background closes the menu, and the Tick lets that close finish before
            // the menu is reopened.
            Click(menu.mainBackground);
            StandIn.Tick();

            // The public list is emptied before reopening. After 10 frames it is still empty,
            // which shows a channel already loaded is not fetched again.
            Messages.publicMessageList.Clear();
            ChatMenuPanel again = Open<ChatMenuPanel>();
            StandIn.RunUntil(() => false, 10);
            Assert.Empty(Messages.publicMessageList);
            // The menu reopens on the market tab, the last one shown.
            Assert.True(again.marketChatPanel.activeSelf);
            MarketChatCell sale = again.marketChatPanel.GetComponent<MarketChatTab>().chatListPrefab.GetComponentsInChildren<MarketChatCell>()[0];
            Assert.Equal("Selling Power Helmet", sale.messageText.text);
            // The market cell's buy button shows the sale price.
            Assert.Equal("300", sale.marketBuyButtonText.text);
        }

        [Fact]
        public void PublicChatShowsTheChannelAndWhatIsSaidOnIt()
        {
            StartToMainScene();
            GameServer.Say(101, "public", "Public", "Fleet, assemble");
            PublicChatTab tab = OpenChat<PublicChatTab>(ChatMenuTab.Public);
            RunUntil(() => Texts(tab).SequenceEqual(OnChannel("public")));
            ChatCell nova = Cells(tab).Last();
            Assert.Equal("Star Fleet", nova.allianceNameText.text);
            // User 101's message shows an alliance name. The later message from user 103 has none,
            // and its label is hidden.
            Assert.True(nova.allianceNameText.gameObject.activeSelf);

            int shown = Cells(tab).Length;
            // An empty message sends nothing: after 30 frames the cell count is unchanged.
            Send(tab, string.Empty);
            StandIn.RunUntil(() => false, 30);
            Assert.Equal(shown, Cells(tab).Length);

            Send(tab, "Hello fleet");
            // The input field is cleared as soon as send is clicked, before the server answers.
            Assert.Equal(string.Empty, tab.chatTextFieldPrefab.GetComponent<InputField>().text);
            RunUntil(() => Texts(tab).LastOrDefault() == "Hello fleet");
            Assert.Equal(Player.Id.ToString(), (string)OnServer("Messages").Elements().Last().Attribute("UserId"));

            GameServer.Say(103, "public", "Public", "Anyone out there?");
            RunUntil(() => Texts(tab).LastOrDefault() == "Anyone out there?");
            Assert.Equal("VoidWalker", Cells(tab).Last().usernameText.text);
            Assert.False(Cells(tab).Last().allianceNameText.gameObject.activeSelf);
        }

        [Fact]
        public void PublicChatKeepsSixtyCellsAndReopensWithTheNewestFifty()
        {
            StartToMainScene();
            PublicChatTab tab = OpenChat<PublicChatTab>(ChatMenuTab.Public);
            RunUntil(() => Cells(tab).Length == OnChannel("public").Length);
            // Tops the channel up from the current cell count to exactly 60 messages.
            for (int i = Cells(tab).Length; i < 60; i++)
            {
                GameServer.Say(102, "public", "Public", "Line " + i);
            }
            RunUntil(() => Cells(tab).Length == 60);
            string oldest = Texts(tab)[0];
            // A 61st message pushes the oldest cell out, so the tab stays at 60 cells.
            GameServer.Say(101, "public", "Public", "One more");
            RunUntil(() => Texts(tab).Last() == "One more");
            Assert.Equal(60, Cells(tab).Length);
            Assert.DoesNotContain(oldest, Texts(tab));

            Click(ChatMenu(tab).mainBackground);
            StandIn.Tick();
            tab = OpenChat<PublicChatTab>(ChatMenuTab.Public);
            RunUntil(() => Cells(tab).Length > 0);
            // After reopening, the tab shows the newest 50 messages from the manager's list,
            // ordered by MessageId.
            Assert.Equal(Messages.publicMessageList.OrderBy(m => m.MessageId).TakeLast(50).Select(m => m.MessageString), Texts(tab));
        }

        [Fact]
        public void TappingAnotherPlayersMessageOpensTheControlPanel()
        {
            StartToMainScene();
            GameServer.Say(103, "public", "Public", "Hi there");
            PublicChatTab tab = OpenChat<PublicChatTab>(ChatMenuTab.Public);
            PublicChatCellControlPanel panel = tab.publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>();
            RunUntil(() => Cells(tab).Length == OnChannel("public").Length);
            Send(tab, "It is me");
            RunUntil(() => Texts(tab).LastOrDefault() == "It is me");
            // Tapping the player's own message must not open the control panel.
            Tap(Cells(tab).Last().gameObject);
            StandIn.RunUntil(() => false, 30);
            Assert.False(panel.gameObject.activeSelf);

            Func<ChatCell> voidWalker = () => Cells(tab).Last(c => c.usernameText.text == "VoidWalker");
            Action open = () =>
            {
                // The panel fades, so open first waits until it is hidden or fully faded out, then
                // taps, then waits for full opacity. This keeps a repeated open from catching a
                // fade in progress.
                RunUntil(() => !panel.gameObject.activeSelf || panel.GetComponent<CanvasGroup>().alpha == 0f);
                Tap(voidWalker().gameObject);
                RunUntil(() => panel.GetComponent<CanvasGroup>().alpha == 1f);
            };
            open();
            Assert.Equal("Add Friend", panel.friendButtonText.text);
            Click(panel.friendButton);
            Assert.Equal("Friend Request Sent", UI.popupPanel.title.text);
            RunUntil(() => OnServer("Friendships").Elements().Any(f => (int)f.Attribute("UserId") == Player.Id && (int)f.Attribute("FriendUserId") == 103));

            // Friendships that involve the player are changed to accepted directly in server data,
            // under GameServer.Sync. GetFriends then refreshes the client's list.
            lock (GameServer.Sync)
            {
                foreach (XElement f in GameServer.Data.Element("Friendships").Elements().Where(f => (int)f.Attribute("UserId") == Player.Id || (int)f.Attribute("FriendUserId") == Player.Id))
                    f.SetAttributeValue("FriendType", "FriendTypeFriend");
            }
            SingletonManager<UserManager>.Instance.GetFriends(null);
            RunUntil(() => SingletonManager<UserManager>.Instance.IsCurrentUserFriendsWithUser(103));
            Tap(voidWalker().gameObject);
            open();
            Assert.Equal("Already Friends", panel.friendButtonText.text);
            // For an existing friend the friend button does nothing, so no option panel appears.
            Click(panel.friendButton);
            Assert.False(UI.optionPanel.gameObject.activeSelf);

            // Blocking asks for confirmation. Afterwards a new message from user 103 still reaches
            // the manager's list but gets no cell in the tab.
            Click(panel.blockButton);
            Yes();
            Assert.Equal("UnBlock", panel.blockButtonText.text);
            GameServer.Say(103, "public", "Public", "Can you hear me?");
            RunUntil(() => Messages.publicMessageList.Any(m => m.MessageString == "Can you hear me?"));
            Assert.DoesNotContain("Can you hear me?", Texts(tab));
            Click(panel.blockButton);
            Yes();
            Assert.Equal("Block", panel.blockButtonText.text);
            // Unblocking removes user 103 from the blocked list.
            Assert.False(SingletonManager<UserManager>.Instance.blockedUsers.IsUserBlocked(103));

            Click(panel.reportButton);
            Yes();
            RunUntil(() => OnServer("Reports").Elements().Any(r => (int)r.Attribute("UserId") == Player.Id && (int)r.Attribute("ReportedUserId") == 103));

            Click(panel.shipButton);
            // The ship button records the inspected user's id before InspectScene loads.
            Assert.Equal(103, InspectSceneController.inspectedUserId);
            RunUntil(() => Scene == "InspectScene");
        }

        [Fact]
        public void AllianceMemberSeesAndSendsAllianceMessagesAndWatchesAReplay()
        {
            StartIn(1, "Member");
            AllianceChatTab tab = OpenChat<AllianceChatTab>(ChatMenuTab.Alliance);
            // The tab is expected to show channel alliance-1 for this player.
            RunUntil(() => Texts(tab).SequenceEqual(OnChannel("alliance-1")));
            // For a member the notice text is hidden and the input field is shown.
            Assert.False(tab.allianceChatNoticeText.gameObject.activeSelf);
            Assert.True(tab.chatTextFieldPrefab.activeSelf);

            Send(tab, "Ready for battle");
            RunUntil(() => Texts(tab).LastOrDefault() == "Ready for battle");

            // Single requires exactly one shown alliance message with a replay button and fails on
            // zero or several.
            AllianceChatCell replay = tab.chatListPrefab.GetComponentsInChildren<AllianceChatCell>().Single(c => c.replayButton.activeSelf);
            Click(replay.replayButton);
            // The replay id is set before BattleScene loads.
            Assert.Equal(1, BattleManager.replayId);
            RunUntil(() => Scene == "BattleScene");
        }

        [Fact]
        public void AllianceChatReopensWithTheNewestEightyMessages()
        {
            StartIn(1, "Member");
            for (int i = 0; i < 80; i++)
            {
                GameServer.Say(101, "alliance-1", "Alliance", "Order " + i);
            }
            AllianceChatTab tab = OpenChat<AllianceChatTab>(ChatMenuTab.Alliance);
            RunUntil(() => Texts(tab).LastOrDefault() == "Order 79");
            Click(ChatMenu(tab).mainBackground);
            StandIn.Tick();
            tab = OpenChat<AllianceChatTab>(ChatMenuTab.Alliance);
            RunUntil(() => Texts(tab).Length == 80);
            // All 80 messages, from "Order 0" to "Order 79", come back in order after reopening.
            Assert.Equal(Enumerable.Range(0, 80).Select(i => "Order " + i), Texts(tab));
        }

        [Fact]
        public void BlockedPlayersAreHiddenInEveryTab()
        {
            StartIn(1, "Member");
            GameServer.Say(101, "public", "Public", "Fleet, assemble");
            SingletonManager<UserManager>.Instance.blockedUsers.AddBlockedUser(102);
            SingletonManager<UserManager>.Instance.blockedUsers.AddBlockedUser(103);
            ChatMenuPanel menu = ChatMenu(OpenChat<PublicChatTab>(ChatMenuTab.Public));
            // Array.IndexOf casts a position in this array to a ChatMenuTab, so the order public,
            // alliance, market must match the enum's order.
            ChatTab[] tabs = { menu.publicChatPanel.GetComponent<ChatTab>(), menu.allianceChatPanel.GetComponent<ChatTab>(), menu.marketChatPanel.GetComponent<ChatTab>() };
            RunUntil(() => Enum.GetValues<ChatChannel>().All(c => !Messages.shouldLoadMessagesForChatChannel(c)));
            foreach (ChatTab tab in tabs)
            {
                Click(TabButton(menu, (ChatMenuTab)Array.IndexOf(tabs, tab)));
                StandIn.RunUntil(() => false, 5);
                // Blocked users 102 and 103 have no cells in any tab, while user 101's message
                // still shows in the public tab.
                Assert.DoesNotContain(Cells(tab), c => c.usernameText.text == "StarDrifter" || c.usernameText.text == "VoidWalker");
            }
            Assert.Contains(Cells(tabs[0]), c => c.usernameText.text == "CaptainNova");
        }

        [Fact]
        public void BattleChatShowsTheBattleChannelsLastTwentyMessages()
        {
            StartToMainScene();
            // The battle id and the battle-77 push subscription are set before BattleScene loads,
            // so the panel reads that battle's channel.
            SingletonManager<BattleManager>.Instance.currentBattle = new Battle { BattleId = 77, ChallengeDesignId = 1 };
            SingletonManager<PusherManager>.Instance.SubscribeToChannel("battle-77", "message");
            SceneManager.LoadScene("BattleScene");
            BattleChatPanel panel = null;
            RunUntil(() => (panel = UnityEngine.Object.FindObjectOfType<BattleChatPanel>()) != null);
            // Turning the panel off and on runs its enable step again for the current battle.
            panel.gameObject.SetActive(false);
            panel.gameObject.SetActive(true);
            Send(panel, "Good luck");
            RunUntil(() => Texts(panel).LastOrDefault() == "Good luck");
            for (int i = 0; i < 20; i++)
            {
                GameServer.Say(103, "battle-77", "Battle", "Shot " + i);
            }
            // "Good luck" plus 20 shots makes 21 messages, but only the 20 shots remain, so the
            // panel keeps the last 20. The extra Tick lets any pending trim finish first.
            RunUntil(() => Texts(panel).LastOrDefault() == "Shot 19");
            StandIn.Tick();
            Assert.Equal(Enumerable.Range(0, 20).Select(i => "Shot " + i), Texts(panel));

            // After switching to battle 78 and re-enabling the panel, messages on battle-77 no
            // longer show.
            SingletonManager<BattleManager>.Instance.currentBattle = new Battle { BattleId = 78, ChallengeDesignId = 1 };
            SingletonManager<PusherManager>.Instance.SubscribeToChannel("battle-78", "message");
            panel.gameObject.SetActive(false);
            panel.gameObject.SetActive(true);
            GameServer.Say(103, "battle-77", "Battle", "Last battle");
            GameServer.Say(103, "battle-78", "Battle", "Next battle");
            RunUntil(() => Texts(panel).LastOrDefault() == "Next battle");
            Assert.DoesNotContain("Last battle", Texts(panel));
        }
    }
}
