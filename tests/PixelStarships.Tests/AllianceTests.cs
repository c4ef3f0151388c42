/*
 * Drives the alliance menu and the alliance chat tab through their UI and checks what they show
 * against the server's Alliances and Users rows, read through OnServer and ServerUser. Tests
 * either start outside any alliance or through StartIn with an alliance id and a membership name.
 * Many first change server rows with SetOnServer or post chat messages with GameServer.Say.
 * OpenMenu and OpenAllianceChat wait for loading to finish. Rows reads a list's children in order,
 * and Row finds a member row by its shown name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using StandInServer;

namespace PixelStarships.Tests
{
    public class AllianceTests : GameTest
    {
        public AllianceTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Waits until the menu's loading panel is hidden before the panel is handed back.
        /// </summary>
        static AllianceMenuPanel OpenMenu()
        {
            AllianceMenuPanel panel = Open<AllianceMenuPanel>();
            RunUntil(() => !panel.allianceMenuLoadingPanel.activeSelf);
            return panel;
        }

        /// <summary>
        /// Takes every child of the list in order; a child without a T gives null in the array.
        /// </summary>
        static T[] Rows<T>(GameObject list) => list.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).ToArray();

        /// <summary>
        /// First throws when no row shows the name, so a missing member fails the test at once.
        /// </summary>
        static AllianceMenuMembersSelection Row(AllianceMenuPanel panel, string name) => Rows<AllianceMenuMembersSelection>(panel.allianceMenuMembersList).First(r => r.playerNameText.text == name);

        /// <summary>
        /// A row counts as manageable only when both its settings button's CanvasGroup and the
        /// row's own Button are interactable.
        /// </summary>
        static bool SettingsShown(AllianceMenuMembersSelection row) => row.settingsButton.GetComponent<CanvasGroup>().interactable && row.GetComponent<Button>().interactable;

        static AllianceChatTab OpenAllianceChat()
        {
            // Waits until the message manager no longer needs to load alliance messages, then
            // ticks once more before the tab is read.
            AllianceChatTab tab = OpenChat<AllianceChatTab>(ChatMenuTab.Alliance);
            RunUntil(() => !SingletonManager<MessageManager>.Instance.shouldLoadMessagesForChatChannel(ChatChannel.Alliance));
            StandIn.Tick();
            return tab;
        }

        [Fact]
        public void OpeningTheMenuOutsideAnAllianceListsAlliancesAndSearches()
        {
            StartToMainScene();
            AllianceMenuPanel panel = OpenMenu();

            Assert.True(panel.allianceMenuJoinPanel.activeSelf);
            var rows = Rows<AllianceMenuSearchResultsSelection>(panel.allianceMenuSearchResultsList);
            Assert.Equal(new[] { "Iron Armada", "Star Fleet" }, rows.Select(r => r.allianceNameText.text));
            Assert.Equal(new[] { "3/100", "2/100" }, rows.Select(r => r.membersText.text));
            Assert.Equal(new[] { "4600", "2300" }, rows.Select(r => r.trophyText.text));

            // Setting the text does not raise onEndEdit, so the test invokes it by hand with the
            // same query. The lower-case query still finds Star Fleet.
            panel.allianceMenuSearchTextField.GetComponent<InputField>().text = "star";
            panel.allianceMenuSearchTextField.GetComponent<InputField>().onEndEdit.Invoke("star");
            RunUntil(() => !panel.allianceMenuLoadingPanel.activeSelf);
            Assert.Equal(new[] { "Star Fleet" }, Rows<AllianceMenuSearchResultsSelection>(panel.allianceMenuSearchResultsList).Select(r => r.allianceNameText.text));
        }

        [Fact]
        public void ApplyingToAnAllianceMakesThePlayerAnApplicant()
        {
            StartToMainScene();
            AllianceMenuPanel panel = OpenMenu();
            GameObject ironArmada = Rows<AllianceMenuSearchResultsSelection>(panel.allianceMenuSearchResultsList)[0].gameObject;

            // Iron Armada is alliance 2. With a minimum of 10 trophies the application is refused
            // with an Oops popup, the menu stays usable, and the server keeps the player a Noob.
            SetOnServer("Alliances", "AllianceId", 2, "MinTrophyRequired", 10);
            Click(ironArmada);
            RunUntil(() => Popup != null);
            Assert.Equal("Oops", UI.popupPanel.title.text);
            Assert.True(panel.GetComponent<CanvasGroup>().interactable);
            Assert.Equal("Noob", ServerUser(Player.Id, "AllianceMembership"));
            Click(UI.popupPanel.button);

            SetOnServer("Alliances", "AllianceId", 2, "MinTrophyRequired", 0);
            // With the minimum back at 0, the click disables the menu and shows the loading panel
            // while the application is sent.
            Click(ironArmada);
            Assert.False(panel.GetComponent<CanvasGroup>().interactable);
            Assert.True(UI.loadingPanel.activeSelf);
            RunUntil(() => Popup != null);

            Assert.Equal("You sent the application to \"Iron Armada\"!", Popup);
            // Unity's bool conversion gives false for a destroyed object, so this checks that the
            // menu was closed.
            Assert.False(panel);
            Assert.Equal(AllianceMembership.Applicant, Player.AllianceMembership);
            Assert.Equal("Iron Armada", UI.allianceNameText.text);
            Assert.Equal("Applicant", ServerUser(Player.Id, "AllianceMembership"));
            // As an applicant, the chat shows a pending notice and no text field.
            AllianceChatTab tab = OpenAllianceChat();
            Assert.Equal("Pending Approval...", tab.allianceChatNoticeText.text);
            Assert.False(tab.chatTextFieldPrefab.activeSelf);
        }

        [Fact]
        public void AMemberSeesTheAllianceAndItsMembers()
        {
            StartIn(2, "CoFounder");
            AllianceMenuPanel panel = OpenMenu();

            Assert.True(panel.allianceMenuMainPanel.activeSelf);
            // Five rows are listed but Members reads 4, because the Applicant row is not counted.
            // Ranking 1 and Trophy 4600 match the Iron Armada search row.
            Assert.Equal(new[] { "Ranking: 1", "Trophy: 4600", "Min Trophy: 0", "Members: 4", "Approval required." }, new[] { panel.allianceMenuInfoRankingText,
                panel.allianceMenuInfoTrophyText, panel.allianceMenuInfoMinTrophyText, panel.allianceMenuInfoTotalMembersText, panel.allianceMenuInfoDescriptionText }.Select(t => t.text));
            var rows = Rows<AllianceMenuMembersSelection>(panel.allianceMenuMembersList);
            Assert.Equal(new[] { "IronLord", "SteelRose", Player.Name, "RustyBolt", "NewHope" }, rows.Select(r => r.playerNameText.text));
            Assert.Equal(new[] { "Founder", "CoFounder", "CoFounder", "Member", "Applicant" }, rows.Select(r => r.playerRoleText.text));
            Assert.True(panel.allianceMenuInfoLeaveButton.activeSelf && panel.allianceMenuInfoEditButton.activeSelf && panel.allianceMenuInfoStationButton.activeSelf);
        }

        [Fact]
        public void ACoFounderEditsTheAlliance()
        {
            StartIn(2, "CoFounder");
            AllianceMenuPanel panel = OpenMenu();

            Click(panel.allianceMenuInfoEditButton);
            // The type starts as Private. One click toggles it, which reaches the server as
            // RequiresApproval false.
            Assert.Equal("Private", panel.allianceMenuEditPanelAllianceTypeButtonText.text);
            panel.allianceMenuEditPanelDescriptionTextField.GetComponent<InputField>().text = "Open to all.";
            panel.allianceMenuEditPanelMinTrophyTextField.GetComponent<InputField>().text = "50";
            Click(panel.allianceMenuEditPanelAllianceTypeButton);
            Click(panel.allianceMenuEditPanelUpdateButton);

            // The panel shows the new values as soon as Update is clicked. The server rows are
            // then polled, the description first, before the other two are read.
            Assert.False(panel.allianceMenuEditPanel.activeSelf);
            Assert.Equal("Open to all.", panel.allianceMenuInfoDescriptionText.text);
            Assert.Equal("Min Trophy: 50", panel.allianceMenuInfoMinTrophyText.text);
            RunUntil(() => OnServer("Alliances", "AllianceId", 2, "AllianceDescription") == "Open to all.");
            Assert.Equal("false", OnServer("Alliances", "AllianceId", 2, "RequiresApproval"));
            Assert.Equal("50", OnServer("Alliances", "AllianceId", 2, "MinTrophyRequired"));
        }

        [Fact]
        public void LeavingTheAllianceClosesTheMenu()
        {
            StartIn(1, "Member");
            AllianceMenuPanel panel = OpenMenu();

            Click(panel.allianceMenuInfoLeaveButton);
            Assert.Equal("Are you sure you want to leave your Alliance?", UI.optionPanel.messageText.text);
            Yes();
            // Waits for the menu to be destroyed. Afterwards the server has the player as Noob
            // again and the local alliance is null.
            RunUntil(() => !panel);

            Assert.Equal("Noob", ServerUser(Player.Id, "AllianceMembership"));
            Assert.Null(SingletonManager<AllianceManager>.Instance.playerAlliance);
            AllianceChatTab tab = OpenAllianceChat();
            Assert.Equal("Once you've built an alliance room and joined an alliance you can chat here.", tab.allianceChatNoticeText.text);
            Assert.False(tab.chatTextFieldPrefab.activeSelf);
        }

        [Fact]
        public void OfficersManageMembers()
        {
            StartIn(2, "Founder");
            AllianceMenuPanel panel = OpenMenu();

            // NewHope (user 107) is the applicant. Approving shows Member in the row at once, and
            // the server follows.
            Click(Row(panel, "NewHope").settingsButton);
            Assert.True(panel.allianceMenuMembersOptionsPanel.activeSelf);
            Click(panel.allianceMenuMembersApproveButton);
            Assert.Equal("Member", Row(panel, "NewHope").playerRoleText.text);
            RunUntil(() => ServerUser(107, "AllianceMembership") == "Member");

            // RustyBolt (user 106) is promoted to CoFounder and then demoted back to Member, each
            // step waited for on the server.
            Click(Row(panel, "RustyBolt").settingsButton);
            Click(panel.allianceMenuMembersPromoteButton);
            RunUntil(() => ServerUser(106, "AllianceMembership") == "CoFounder");
            Click(Row(panel, "RustyBolt").settingsButton);
            Click(panel.allianceMenuMembersDemoteButton);
            RunUntil(() => ServerUser(106, "AllianceMembership") == "Member");
            Assert.Equal("Member", Row(panel, "RustyBolt").playerRoleText.text);

            // Kicking needs a Yes in the option panel. The server then gives NewHope AllianceId 0,
            // and the row disappears from the list.
            Click(Row(panel, "NewHope").settingsButton);
            Click(panel.allianceMenuMembersKickButton);
            Yes();
            RunUntil(() => ServerUser(107, "AllianceId") == "0");
            RunUntil(() => !Rows<AllianceMenuMembersSelection>(panel.allianceMenuMembersList).Any(r => r.playerNameText.text == "NewHope"));

            // SteelRose (user 105) is taken out of the alliance on the server first, so kicking
            // her from the row still shown fails with a popup.
            SetOnServer("Users", "Id", 105, "AllianceId", 0);
            Click(Row(panel, "SteelRose").settingsButton);
            Click(panel.allianceMenuMembersKickButton);
            Yes();
            RunUntil(() => Popup != null);
            Assert.Equal("You are unable to kick this member at this time. Please try again later.", Popup);
            Click(UI.popupPanel.button);

            // Handing the founder role to RustyBolt turns the player into a CoFounder locally at
            // once. The server then shows RustyBolt as Founder and the player as CoFounder.
            Click(Row(panel, "RustyBolt").settingsButton);
            Click(panel.allianceMenuMembersFounderButton);
            Yes();
            Assert.Equal(AllianceMembership.CoFounder, Player.AllianceMembership);
            RunUntil(() => ServerUser(106, "AllianceMembership") == "Founder");
            Assert.Equal("CoFounder", ServerUser(Player.Id, "AllianceMembership"));
        }

        [Fact]
        public void AnOfficerAnswersApplicationsFromTheAllianceChat()
        {
            // User 103 (VoidWalker) is made an applicant of alliance 2. Two Application messages
            // are posted on the alliance-2 channel before the game starts, NewHope's first.
            SetOnServer("Users", "Id", 103, "AllianceId", 2);
            SetOnServer("Users", "Id", 103, "AllianceMembership", "Applicant");
            GameServer.Say(107, "alliance-2", "Alliance", "NewHope wants to join the alliance.", 0, "Application");
            GameServer.Say(103, "alliance-2", "Alliance", "VoidWalker wants to join the alliance.", 0, "Application");
            StartIn(2, "Member");
            AllianceChatTab tab = OpenAllianceChat();
            AllianceChatCell[] cells = tab.chatListPrefab.GetComponentsInChildren<AllianceChatCell>();
            // Even with the player a plain Member, every application cell shows both accept and
            // reject.
            Assert.True(cells.All(c => c.acceptButton.activeSelf && c.rejectButton.activeSelf));

            // cells[0] is NewHope's application and cells[1] is VoidWalker's, in the order they
            // were posted. Accepting makes NewHope a Member, rejecting sets VoidWalker's
            // AllianceId to 0, and each cell's text changes to say so.
            Click(cells[0].acceptButton);
            RunUntil(() => cells[0].messageText.text == "NewHope has been approved");
            Assert.Equal("Member", ServerUser(107, "AllianceMembership"));
            Click(cells[1].rejectButton);
            RunUntil(() => cells[1].messageText.text == "VoidWalker has been rejected");
            Assert.Equal("0", ServerUser(103, "AllianceId"));
        }

        /// <summary>
        /// Each role manages only the ranks below it, read top to bottom in the member list. A
        /// Member manages only the Applicant NewHope; a CoFounder also manages the Member
        /// RustyBolt; the Founder also manages the CoFounder SteelRose. IronLord's settings never
        /// open the options panel.
        /// </summary>
        [Theory]
        [InlineData("Member", "NewHope")]
        [InlineData("CoFounder", "RustyBolt,NewHope")]
        [InlineData("Founder", "SteelRose,RustyBolt,NewHope")]
        public void OnlyMembersBelowThePlayerCanBeManaged(string membership, string managed)
        {
            StartIn(2, membership);
            AllianceMenuPanel panel = OpenMenu();

            Assert.Equal(managed.Split(','), Rows<AllianceMenuMembersSelection>(panel.allianceMenuMembersList).Where(SettingsShown).Select(r => r.playerNameText.text));
            // Only a Member lacks the edit button.
            Assert.Equal(membership != "Member", panel.allianceMenuInfoEditButton.activeSelf);
            Click(Row(panel, "IronLord").settingsButton);
            Assert.False(panel.allianceMenuMembersOptionsPanel.activeSelf);

            // For the applicant NewHope only Approve is offered, plus the founder hand-over when
            // the player is Founder.
            Click(Row(panel, "NewHope").settingsButton);
            Assert.True(panel.allianceMenuMembersApproveButton.activeSelf);
            Assert.False(panel.allianceMenuMembersPromoteButton.activeSelf || panel.allianceMenuMembersDemoteButton.activeSelf);
            Assert.Equal(membership == "Founder", panel.allianceMenuMembersFounderButton.activeSelf);
            if (membership != "Member")
            {
                // RustyBolt is a Member: Approve is hidden, Promote is usable and Demote is not.
                Click(Row(panel, "RustyBolt").settingsButton);
                Assert.False(panel.allianceMenuMembersApproveButton.activeSelf);
                Assert.True(panel.allianceMenuMembersPromoteButton.GetComponent<Button>().interactable);
                Assert.False(panel.allianceMenuMembersDemoteButton.GetComponent<Button>().interactable);
            }
        }

        [Fact]
        public void TheLastMemberIsWarnedThatTheAllianceDisbands()
        {
            // Users 101 and 102 are taken out of alliance 1 on the server, leaving the player as
            // its only member.
            SetOnServer("Users", "Id", 101, "AllianceId", 0);
            SetOnServer("Users", "Id", 102, "AllianceId", 0);
            StartIn(1, "Founder");
            AllianceMenuPanel panel = OpenMenu();

            Click(panel.allianceMenuInfoLeaveButton);
            Assert.Equal("You are the last member in this alliance. The alliance will disband after you leave.", UI.optionPanel.messageText.text);
            Yes();
            RunUntil(() => !panel);
            // After the player leaves, alliance 1 has no row on the server, so OnServer gives
            // null.
            Assert.Null(OnServer("Alliances", "AllianceId", 1));
        }
    }
}
