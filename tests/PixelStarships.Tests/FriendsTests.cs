using System.Linq;
using System.Xml.Linq;
using Facebook.Unity;
using UnityEngine.UI;
using Xunit;
using StandInServer;

namespace PixelStarships.Tests
{
    public class FriendsTests : GameTest
    {
        public FriendsTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Used only after StartToMainScene has loaded the player's ship.
        /// </summary>
        static Ship Ship => SingletonManager<ShipManager>.Instance.playerShip;

        /// <summary>
        /// Replaces any pair between the player and other with a two-way pair. mine is the
        /// FriendType on the player's row, and theirs is the FriendType on the other user's row.
        /// </summary>
        static void Befriend(int other, string mine = "FriendTypeFriend", string theirs = "FriendTypeFriend")
        {
            // Doing the removal and both additions under one lock makes them a single step for
            // anything else holding GameServer.Sync.
            lock (GameServer.Sync)
            {
                // Matching on the sum of the two ids catches both directions at once: with ids 5
                // and 101 the sum is 106 for both 5→101 and 101→5.
                GameServer.Data.Element("Friendships").Elements().Where(f => (int)f.Attribute("UserId") + (int)f.Attribute("FriendUserId") == Player.Id + other).Remove();
                GameServer.Data.Element("Friendships").Add(new XElement("Friendship", new XAttribute("UserId", Player.Id), new XAttribute("FriendUserId", other), new XAttribute("FriendType", mine)),
                    new XElement("Friendship", new XAttribute("UserId", other), new XAttribute("FriendUserId", Player.Id), new XAttribute("FriendType", theirs)));
            }
        }

        /// <summary>
        /// Returns the FriendType of the row from userId to friendUserId, or null when no such row
        /// exists. It reads from a copy of Friendships taken under the lock.
        /// </summary>
        static string Friendship(int userId, int friendUserId) => (string)OnServer("Friendships").Elements().FirstOrDefault(f => (int)f.Attribute("UserId") == userId && (int)f.Attribute("FriendUserId") == friendUserId)?.Attribute("FriendType");

        /// <summary>
        /// GetComponentsInChildren without includeInactive returns only active cells, so hidden
        /// cells are not counted.
        /// </summary>
        static FriendCell[] Friends(FriendsChatTab tab) => tab.chatFriendListPrefab.GetComponentsInChildren<FriendCell>();
        static FriendCell Friend(FriendsChatTab tab, string label) => Friends(tab).First(c => Label(c) == label);
        /// <summary>
        /// Cells with the centered text active report that text; the fixed entries do, as the first
        /// test's labels show. All other cells report the username.
        /// </summary>
        static string Label(FriendCell c) => c.cellCenterText.gameObject.activeSelf ? c.cellCenterText.text : c.cellUsernameText.text;

        /// <summary>
        /// Waits for exactly cells friend cells and for private messages to finish loading, so the
        /// list is settled before any asserts. With no friends seeded there are four cells: the
        /// three fixed ones plus VoidWalker's pending request.
        /// </summary>
        static FriendsChatTab OpenFriends(int cells)
        {
            FriendsChatTab tab = OpenChat<FriendsChatTab>(ChatMenuTab.Friends);
            RunUntil(() => Friends(tab).Length == cells && !SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Private));
            return tab;
        }

        static FriendSearchCell[] Search(FriendsChatTab tab, string name)
        {
            Tap(Friend(tab, "+ Add Friends").gameObject);
            tab.chatTextFieldPrefab.GetComponent<InputField>().text = name;
            // Setting text alone does not raise onEndEdit, so the search is started by invoking it
            // by hand.
            tab.chatTextFieldPrefab.GetComponent<InputField>().onEndEdit.Invoke(name);
            // Waits for a result with exactly this username but returns every result cell, so
            // callers filter further when other matches can appear.
            RunUntil(() => tab.chatListPrefab.GetComponentsInChildren<FriendSearchCell>().Any(c => c.usernameText.text == name));
            return tab.chatListPrefab.GetComponentsInChildren<FriendSearchCell>();
        }

        [Fact]
        public void FriendsListShowsTheFixedCellsThenFriendsByTrophies()
        {
            StartToMainScene();
            // Seeding 102 before 101 shows that the list order does not follow insertion order:
            // CaptainNova (101) still comes before StarDrifter (102).
            Befriend(102);
            Befriend(101);
            FriendsChatTab tab = OpenFriends(6);
            Assert.Equal(new[] { "Facebook Login", "+ Add Friends", "Group", "VoidWalker", "CaptainNova", "StarDrifter" }, Friends(tab).Select(Label));
            PixelStarships.Sprite approval = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("AddFriendButton");
            // Skip(3) passes the fixed cells, so only VoidWalker's pending request carries the
            // AddFriendButton sprite.
            Assert.Equal(new[] { true, false, false }, Friends(tab).Skip(3).Select(c => c.GetComponent<Image>().sprite == approval.unitySprite));
        }

        [Fact]
        public void FacebookCellLogsInThenInvites()
        {
            StartToMainScene();
            FriendsChatTab tab = OpenFriends(4);
            Tap(Friend(tab, "Facebook Login").gameObject);
            // After login, the Facebook cell's label changes to "Invite Friends".
            RunUntil(() => Friends(tab).Any(c => Label(c) == "Invite Friends"));
            Assert.True(SingletonManager<FacebookManager>.Instance.isLoggedIn);
            // Counting the recorded app requests first shows that tapping Invite adds exactly one.
            int sent = FB.AppRequests.Count;
            Tap(Friend(tab, "Invite Friends").gameObject);
            Assert.Equal(sent + 1, FB.AppRequests.Count);
        }

        [Fact]
        public void FindingAPlayerAndAddingSendsAFriendRequest()
        {
            StartToMainScene();
            FriendsChatTab tab = OpenFriends(4);
            FriendSearchCell drifter = Search(tab, "StarDrifter").Single();
            Assert.Equal("Add", drifter.addButtonText.text);
            Click(drifter.addButton);
            // The label changes to "Added" at once, before the server answers.
            Assert.Equal("Added", drifter.addButtonText.text);
            // The server then marks the player's row Invited and the other user's row Approval.
            RunUntil(() => Friendship(Player.Id, 102) == "FriendTypeInvited");
            Assert.Equal("FriendTypeApproval", Friendship(102, Player.Id));
        }

        [Fact]
        public void AcceptingAFriendRequestOpensTheChat()
        {
            StartToMainScene();
            FriendsChatTab tab = OpenFriends(4);
            Tap(Friend(tab, "VoidWalker").gameObject);
            Assert.Equal("VoidWalker has sent you a friend request", tab.chatFriendInfoPanelText.text);
            Assert.True(tab.chatFriendInfoPanelAcceptButton.activeSelf);
            Click(tab.chatFriendInfoPanelAcceptButton);
            // Accepting the request puts the request text into the chat list as a message.
            RunUntil(() => Texts(tab).Contains("VoidWalker has sent you a friend request"));
            // VoidWalker is user 103; their row toward the player becomes Friend.
            Assert.Equal("FriendTypeFriend", Friendship(103, Player.Id));
            Assert.True(tab.chatFriendDeleteButton.activeSelf);
        }

        [Fact]
        public void PrivateAndGroupChatShowTheirOwnMessages()
        {
            StartToMainScene();
            Befriend(101);
            Befriend(102);
            lock (GameServer.Sync)
            {
                XElement first = GameServer.Say(101, "private", "Private", "Hi captain", Player.Id);
                GameServer.Say(101, "private", "Private", "Convoy report", Player.Id).SetAttributeValue("MessageDate", first.Attribute("MessageDate").Value);
            }
            GameServer.Say(102, "private", "Private", "Hello everyone");
            // This private message goes from 103 to 101, so it must not appear in the player's
            // chats.
            GameServer.Say(103, "private", "Private", "Not for you", 101);
            FriendsChatTab tab = OpenFriends(6);
            RunUntil(() => Texts(tab).SequenceEqual(new[] { "Hello everyone" }));
            tab.chatTextFieldPrefab.GetComponent<InputField>().text = "Hi all";
            Click(tab.chatSendButtonPrefab);
            RunUntil(() => Texts(tab).Last() == "Hi all");

            Tap(Friend(tab, "CaptainNova").gameObject);
            RunUntil(() => Texts(tab).SequenceEqual(new[] { "Hi captain", "Convoy report" }));
            tab.chatTextFieldPrefab.GetComponent<InputField>().text = "Hi Nova";
            Click(tab.chatSendButtonPrefab);
            RunUntil(() => Texts(tab).Last() == "Hi Nova");
            // A message arriving while the chat is open is appended after the player's own "Hi
            // Nova".
            GameServer.Say(101, "private", "Private", "Welcome aboard", Player.Id);
            RunUntil(() => Texts(tab).SequenceEqual(new[] { "Hi captain", "Convoy report", "Hi Nova", "Welcome aboard" }));

            Tap(Friend(tab, "StarDrifter").gameObject);
            RunUntil(() => Texts(tab).Length == 0);
            Assert.True(tab.chatFriendInfoPanel.activeSelf);
            Assert.Equal("No Messages", tab.chatFriendInfoPanelText.text);
        }

        [Fact]
        public void GroupChatReopensWithTheNewestMessages()
        {
            StartToMainScene();
            Befriend(101);
            lock (GameServer.Sync)
            {
                for (int i = 0; i < 45; i++)
                {
                    // Dates i seconds apart in sortable "s" format give a strict order by i.
                    GameServer.Say(101, "private", "Private", "Line " + i).SetAttributeValue("MessageDate", System.DateTime.UtcNow.AddSeconds(i).ToString("s"));
                }
            }
            FriendsChatTab tab = OpenFriends(5);
            Tap(Friend(tab, "Group").gameObject);
            RunUntil(() => Texts(tab).Length == 41);
            Assert.Equal(Enumerable.Range(4, 41).Select(i => "Line " + i), Texts(tab));
        }

        [Fact]
        public void DeletingAFriendRemovesThemEverywhere()
        {
            StartToMainScene();
            Befriend(101);
            FriendsChatTab tab = OpenFriends(5);
            Tap(Friend(tab, "CaptainNova").gameObject);
            Click(tab.chatFriendDeleteButton);
            // Deleting removes CaptainNova's cell, going from five cells to four, and the friend's
            // row on the server.
            RunUntil(() => Friends(tab).Length == 4 && Friendship(101, Player.Id) == null);
            Assert.Equal("Friend Removed", tab.chatFriendInfoPanelText.text);
        }

        static MarketChatCell Sale(MarketChatTab tab, int saleId)
        {
            MarketChatCell cell = null;
            // The lambda assigns cell as a side effect, so the cell that ended the wait is
            // returned without searching again.
            RunUntil(() => (cell = tab.chatListPrefab.GetComponentsInChildren<MarketChatCell>().FirstOrDefault(c => c.messageModel.SaleId == saleId)) != null);
            return cell;
        }

        static void Buy(MarketChatCell cell)
        {
            // Buying asks for confirmation first, and Yes waits until the confirm button is
            // interactable.
            Click(cell.marketBuyButton.gameObject);
            Assert.Equal("Are you sure?", UI.optionPanel.titleText.text);
            Yes();
        }

        [Fact]
        public void BuyingASalePaysAndTakesTheItem()
        {
            StartToMainScene();
            MarketChatTab tab = OpenChat<MarketChatTab>(ChatMenuTab.Market);
            // Sale 2 is Combat Gloves priced 200 gas.
            MarketChatCell gloves = Sale(tab, 2);
            Assert.Equal("200", gloves.marketBuyButtonText.text);
            Assert.Equal(SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconFuel").unitySprite, gloves.marketBuyButtonIcon.GetComponent<Image>().sprite);
            Assert.False(gloves.timeTextGameObject.activeSelf);
            Assert.True(gloves.marketBuyButton.transform.parent.gameObject.activeSelf);
            Buy(gloves);
            Assert.Equal("Buy Combat Gloves for 200 gas?", UI.optionPanel.messageText.text);
            // Gas drops from 1000 to 800 on the client and on the server, as the next line
            // confirms.
            RunUntil(() => UI.gasText.text == "800/2000");
            Assert.Equal("800", OnServer("Items", "ItemId", Ship.GasItem.ItemId, "Quantity"));
            Assert.Equal("true", OnServer("Sales", "SaleId", 2, "Sold"));
            // The bought gloves arrive as item design 13 with quantity 1.
            Assert.Equal(1, Ship.GetItemByItemDesignId(13).Quantity);
            RunUntil(() => gloves.messageText.text == "Sold Combat Gloves");
            Assert.False(gloves.marketBuyButton.transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void MarketRefusesOwnUnaffordableAndSoldSales()
        {
            StartToMainScene();
            // Posts a market sale from the player, so its own cell must hide the buy button.
            GameServer.Say(Player.Id, "market", "Market", "Selling Gas", 0, "None", "gas:5");
            // Sale 1 is marked sold on the server before the market opens, so the client finds out
            // only when it tries to buy.
            SetOnServer("Sales", "SaleId", 1, "Sold", true);
            MarketChatTab tab = OpenChat<MarketChatTab>(ChatMenuTab.Market);
            RunUntil(() => tab.chatListPrefab.GetComponentsInChildren<MarketChatCell>().Any(c => c.messageModel.UserId == Player.Id));
            Assert.False(tab.chatListPrefab.GetComponentsInChildren<MarketChatCell>().Single(c => c.messageModel.UserId == Player.Id).marketBuyButton.transform.parent.gameObject.activeSelf);

            Buy(Sale(tab, 3));
            Assert.Equal("Purchase Failed", UI.popupPanel.title.text);
            Assert.Equal("You need 800 Starbux but you only have 500.", Popup);
            Assert.Equal("false", OnServer("Sales", "SaleId", 3, "Sold"));

            MarketChatCell helmet = Sale(tab, 1);
            Buy(helmet);
            RunUntil(() => helmet.marketBuyButtonText.text == "Unavailable");
            Assert.Equal("Purchase Failed:", UI.popupPanel.title.text);
            Assert.Equal("This item has already been sold", Popup);
            Assert.False(helmet.marketBuyButton.interactable);
            Assert.Equal("1000", OnServer("Items", "ItemId", Ship.MineralItem.ItemId, "Quantity"));
        }

        static InboxChatCell[] Inbox(int cells)
        {
            InboxChatTab tab = OpenChat<InboxChatTab>(ChatMenuTab.Inbox);
            RunUntil(() => tab.chatListPrefab.GetComponentsInChildren<InboxChatCell>().Length == cells);
            return tab.chatListPrefab.GetComponentsInChildren<InboxChatCell>();
        }

        /// <summary>
        /// The inbox opens with 86 cells: the 80 new notes plus the six seeded reward messages.
        /// </summary>
        [Fact]
        public void InboxReopensWithTheNewestEightyMessages()
        {
            StartToMainScene();
            for (int i = 0; i < 80; i++)
            {
                GameServer.Say(101, "system", "System", "Note " + i, Player.Id);
            }
            Inbox(86);
            // Closes the chat menu, and the single Tick lets the close run before Inbox opens the
            // menu again.
            Click(UI.menuPanel.GetComponentInChildren<ChatMenuPanel>().mainBackground);
            UnityEngine.StandIn.Tick();
            // After reopening, only the 80 notes remain and the six older rewards drop out.
            Assert.Equal(Enumerable.Range(0, 80).Select(i => "Note " + i), Inbox(80).Select(c => c.messageText.text));
        }

        [Fact]
        public void InboxRewardsAreClaimedOnce()
        {
            StartToMainScene();
            // The rewards are 500 minerals, 400 gas, 100 Starbux, two Combat Gloves, a crew member
            // and a room.
            InboxChatCell[] rewards = Inbox(6);
            Assert.Equal(new[] { "500", "400", "100", "Combat Gloves x2", "Hero Marine", "Missile Factory" }, rewards.Select(c => c.usernameText.text));
            foreach (InboxChatCell reward in rewards)
            {
                Click(reward.inboxCollectButton.gameObject);
                RunUntil(() => reward.inboxCollectButtonText.text == "Collected!");
            }
            // Starting from 1000 minerals, 1000 gas and 500 Starbux gives 1500, 1400 and 600.
            Assert.Equal(new[] { 1500, 1400, 600 }, new[] { Ship.TotalMinerals, Ship.TotalGas, Player.Credits });
            Assert.Equal(new[] { "1500/2000", "1400/2000", "600" }, new[] { UI.mineralText.text, UI.gasText.text, UI.starbuxText.text });
            Item gloves = Ship.GetItemByItemDesignId(13);
            Assert.Equal("2", UI.inventoryEquipmentList.transform.Find("Item" + gloves.ItemId).Find("Quantity").GetComponent<Text>().text);
            Assert.Contains(UI.inventoryRoomList.GetComponentsInChildren<RoomEntity>(), r => r.room.RoomDesignId == 10 && Ship.Rooms.Contains(r.room));
            Assert.Contains(UI.inventoryCharacterList.GetComponentsInChildren<CharacterEntity>(), c => c.Character.CharacterName == "Hero Marine" && Ship.Characters.Contains(c.Character));

            // Restart keeps the server data, so each reward still shows Collected! after a fresh
            // start.
            Restart();
            Assert.All(Inbox(6), c => Assert.Equal("Collected!", c.inboxCollectButtonText.text));
        }

        [Fact]
        public void FullAndAlmostFullStorageStopOrWarnAClaim()
        {
            StartToMainScene();
            int[] ids = { Ship.MineralItem.ItemId, Ship.GasItem.ItemId, Ship.GetItemByItemDesignId(10).ItemId };
            // The first pass has minerals full (2000), gas 1800 and the item at 46. The second
            // pass has minerals 1800, gas full and the item at 47.
            foreach (int[] quantities in new[] { new[] { 2000, 1800, 46 }, new[] { 1800, 2000, 47 } })
            {
                for (int i = 0; i < 3; i++)
                {
                    SetOnServer("Items", "ItemId", ids[i], "Quantity", quantities[i]);
                }
                Restart();
                InboxChatCell[] rewards = Inbox(6);
                // Claims rewards 0, 1 and 3, which are minerals, gas and gloves. The Starbux
                // reward at index 2 is skipped, so index 2 of the arrays below is padding.
                foreach (int i in new[] { 0, 1, 3 })
                {
                    // Popup returns null while the panel is hidden, so hiding it first means each
                    // check sees only this claim's popup.
                    UI.popupPanel.gameObject.SetActive(false);
                    Click(rewards[i].inboxCollectButton.gameObject);
                    string kind = new[] { "mineral", "gas", "", "item" }[i];
                    // Storage counts as full at 2000 for minerals and gas and at 47 for the item.
                    if (quantities[i == 3 ? 2 : i] == new[] { 2000, 2000, 0, 47 }[i])
                    {
                        Assert.Equal("Oops", UI.popupPanel.title.text);
                        Assert.Equal("Your " + kind + " storage is full", Popup);
                        continue;
                    }
                    Assert.Equal("Not enough storage", UI.optionPanel.titleText.text);
                    // The loss is the overflow. First pass: 1800+400-2000=200 gas, and 46+2-47=1
                    // glove. Second pass: 1800+500-2000=300 minerals.
                    Assert.Equal("Your " + kind + " storage is almost full. You will lose " + new[] { 300, 200, 0, 1 }[i] + " " + (i == 3 ? "Combat Gloves" : kind) + " if you continue.", UI.optionPanel.messageText.text);
                    // Only the mineral claim is accepted, which fills minerals to 2000 on the
                    // server.
                    if (i != 0)
                    {
                        Click(UI.optionPanel.noButton.gameObject);
                        continue;
                    }
                    Yes();
                    RunUntil(() => OnServer("Items", "ItemId", ids[i], "Quantity") == "2000" && rewards[i].inboxCollectButtonText.text == "Collected!");
                }
            }
            // Both gloves claims were refused or declined, so the player has none.
            Assert.Null(Ship.GetItemByItemDesignId(13));
        }

        [Fact]
        public void FriendTypesShowTheirInfoPanelAndSearchMarksFriendsAndYourself()
        {
            StartToMainScene();
            // Player Invited with 101 Approval shows Pending Approval. Player Ignore with 102
            // Invited shows Declined.
            Befriend(101, "FriendTypeInvited", "FriendTypeApproval");
            Befriend(102, "FriendTypeIgnore", "FriendTypeInvited");
            FriendsChatTab tab = OpenFriends(6);
            Tap(Friend(tab, "CaptainNova").gameObject);
            Assert.Equal("Pending Approval...", tab.chatFriendInfoPanelText.text);
            Tap(Friend(tab, "StarDrifter").gameObject);
            Assert.Equal("Friend Request Declined", tab.chatFriendInfoPanelText.text);
            Assert.False(tab.chatFriendInfoPanelAcceptButton.activeSelf || tab.chatFriendDeleteButton.activeSelf || tab.chatTextFieldPrefab.activeSelf);
            Tap(Friend(tab, "VoidWalker").gameObject);
            Click(tab.chatFriendInfoPanelRejectButton);
            Assert.Equal("Friend Request Ignored", tab.chatFriendInfoPanelText.text);
            // Rejecting VoidWalker's request files a report from the player about user 103 on the
            // server.
            RunUntil(() => OnServer("Reports").Elements().Any(r => (int)r.Attribute("UserId") == Player.Id && (int)r.Attribute("ReportedUserId") == 103));

            Befriend(102);
            // The client's friend list was loaded earlier, so GetFriends fetches it again to see
            // the new friendship.
            SingletonManager<UserManager>.Instance.GetFriends(null);
            RunUntil(() => SingletonManager<UserManager>.Instance.IsCurrentUserFriendsWithUser(102));
            FriendSearchCell drifter = Search(tab, "StarDrifter").First(c => c.userModel.Id == 102);
            Assert.Equal("Added", drifter.addButtonText.text);
            Assert.False(drifter.addButton.GetComponent<Button>().interactable);
            // Searching your own name shows your cell with its add button disabled outright, not
            // just made non-interactable.
            Assert.False(Search(tab, Player.Name).First(c => c.userModel.Id == Player.Id).addButton.GetComponent<Button>().enabled);
        }
    }
}
