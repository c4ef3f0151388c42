using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class ChallengeTests : GameTest
    {
        public ChallengeTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Reports whether a flow fetched an asset by checking that the file exists under
        /// DataPath/AssetFiles.
        /// </summary>
        bool Downloaded(string file) => System.IO.File.Exists(Path.Combine(DataPath, "AssetFiles", file));

        static ChallengeMenuPanel OpenMenu()
        {
            return Open<ChallengeMenuPanel>();
        }

        static ChallengeMenuPanel Joined()
        {
            // Joined clicks join and waits for the match button, the state after a successful
            // join, so later steps start from a joined player.
            ChallengeMenuPanel panel = OpenMenu();
            Click(panel.joinButton);
            RunUntil(() => panel.matchButton.activeSelf);
            return panel;
        }

        [Fact]
        public void OpeningShowsTheRunningChallenge()
        {
            StartToMainScene();
            ChallengeMenuPanel panel = OpenMenu();
            Assert.Equal("Weekly Tournament", panel.titleText.text);
            Assert.Equal("Fight other captains in real time.", panel.descriptionText.text);
            // With no wins or losses yet, both counters read 0 out of the challenge's limit of 3.
            Assert.Equal(new[] { "0/3", "0/3" }, new[] { panel.winParameterText.text, panel.loseParameterText.text });
            Assert.True(panel.achievementPanel.activeSelf);
            Assert.Equal("Tournament Contender", panel.achievementText.text);
            // The first entry is free: the text reads "FREE" and there is no cost icon. In
            // ThePlayersStateChoosesJoinMatchOrCollect, setting LastChallengeDesignId to 1 turns
            // the fee on instead.
            Assert.Equal(new[] { "FREE", "First entry free" }, new[] { panel.joinButtonText.text, panel.joinInfoText.text });
            Assert.Equal(new[] { true, false, false, false }, new[] { panel.joinButton.activeSelf, panel.joinCostIcon.activeSelf, panel.matchButton.activeSelf, panel.collectButton.activeSelf });
        }

        [Fact]
        public void WithNoChallengeRunningNoButtonIsShown()
        {
            StartToMainScene();
            // Moving the design's EndDate one day into the past leaves no challenge running. The
            // panel then shows empty texts, 0/0 counters and no buttons.
            SingletonManager<ChallengeManager>.Instance.GetChallengeDesignById(1).EndDate = DateTime.UtcNow.AddDays(-1);
            ChallengeMenuPanel panel = OpenMenu();
            Assert.Equal(new[] { "", "", "", "0/0", "0/0" }, new[] { panel.titleText.text, panel.descriptionText.text, panel.achievementText.text, panel.winParameterText.text, panel.loseParameterText.text });
            Assert.False(panel.achievementPanel.activeSelf);
            Assert.False(panel.joinButton.activeSelf || panel.matchButton.activeSelf || panel.collectButton.activeSelf);
        }

        [Fact]
        public void JoiningForFreeShowsMatch()
        {
            StartToMainScene();
            Joined();
            // A free join writes design 1 into both ChallengeDesignId and LastChallengeDesignId on
            // the server and leaves the credits at 500.
            Assert.Equal(new[] { "1", "1", "500" }, new[] { ServerUser(Player.Id, "ChallengeDesignId"), ServerUser(Player.Id, "LastChallengeDesignId"), ServerUser(Player.Id, "Credits") });
            Assert.Equal(500, Player.Credits);
        }

        [Fact]
        public void MatchingLoadsBothShipsAndGoesToBattle()
        {
            StartToMainScene();
            ChallengeMenuPanel panel = Joined();
            Click(panel.matchButton);
            // The search panel shows at once on click, while the progress panel appears only after
            // the server pairs the players.
            Assert.True(panel.searchPanel.activeInHierarchy);
            Assert.False(panel.mainMenuFrame.activeSelf);
            RunUntil(() => panel.progressPanel.activeInHierarchy);
            Assert.False(panel.searchPanel.activeSelf);
            Assert.NotNull(panel.player2Icon.GetComponent<Image>().sprite);
            // Both sliders at 100 means both sides finished loading. The server's battle record
            // holds the same two values, checked below.
            RunUntil(() => panel.player1ProgressSlider.value == 100 && panel.player2ProgressSlider.value == 100);
            RunUntil(() => Scene == "BattleScene");

            BattleManager battles = SingletonManager<BattleManager>.Instance;
            Battle battle = battles.currentBattle;
            // The current battle is also the top of battleStack.
            Assert.Same(battle, battles.battleStack.Peek());
            Assert.Equal(new[] { "100", "100" }, new[] { OnServer("Battles", "BattleId", battle.BattleId, "AttackingProgress"), OnServer("Battles", "BattleId", battle.BattleId, "DefendingProgress") });
            Assert.Equal(Player.Id, battle.AttackingUser.Id);
            Assert.Equal("IronDuke", battle.DefendingUser.Name);
            Ship opponent = battles.defendingShip;
            Assert.Equal("Iron Bastion", opponent.ShipName);
            // Per-room action counts, per-character part counts and item quantities show that the
            // whole defending ship was loaded, not only its header.
            Assert.Equal(new[] { 0, 2, 0 }, opponent.Rooms.Select(r => r.RoomActions.Count));
            Assert.All(opponent.Characters, c => Assert.Equal(3, c.parts.Count));
            Assert.Equal(new[] { 600, 4 }, opponent.itemList.Select(i => i.Quantity));
            // The attacking ship's item count must equal the number of Starter items on the
            // server.
            Assert.Equal(OnServer("Starter").Element("Items").Elements().Count(), battles.attackingShip.itemList.Count);
            Assert.True(Downloaded("sounds/battle_alarm.wav"));
        }

        [Fact]
        public void CancelLeavesTheQueue()
        {
            StartToMainScene();
            SetOnServer("Users", "Id", 108, "ChallengeDesignId", 0); // the seeded opponent is away: a match request waits in the queue
            ChallengeMenuPanel panel = Joined();
            Click(panel.matchButton);
            // Waiting for the server to record MatchingChallengeDesignId "1" makes sure the
            // request is queued before cancel is clicked.
            RunUntil(() => ServerUser(Player.Id, "MatchingChallengeDesignId") == "1");
            Click(panel.cancelButton);
            RunUntil(() => panel.mainMenuFrame.activeSelf);
            Assert.False(panel.matchLoadingDialog.activeSelf);
            // Cancelling removes the queue entry, so the server user no longer has a
            // MatchingChallengeDesignId value.
            Assert.Null(ServerUser(Player.Id, "MatchingChallengeDesignId"));
        }

        [Fact]
        public void LoadingThatDoesNotFinishTimesOut()
        {
            StartToMainScene();
            SetOnServer("Users", "Id", 108, "ChallengeDesignId", 0); // the seeded opponent is away: a match request waits in the queue
            // Marking user 102 as queued for challenge 1 gives the match an opponent. Player 2's
            // progress is then expected to stay at 0 until the session times out.
            SetOnServer("Users", "Id", 102, "MatchingChallengeDesignId", 1);
            ChallengeMenuPanel panel = Joined();
            Click(panel.matchButton);
            RunUntil(() => panel.player1ProgressSlider.value == 100);
            RunUntil(() => Popup != null);
            Assert.Equal("Session timed out. Please try again.", Popup);
            Assert.Equal(0, panel.player2ProgressSlider.value);
            // After the timeout the server marks the battle as Cancelled.
            RunUntil(() => OnServer("Battles", "BattleId", SingletonManager<BattleManager>.Instance.currentBattle.BattleId, "Cancelled") == "true");
            Click(UI.popupPanel.button);
            // !panel relies on Unity's overloaded bool for destroyed objects, so this waits until
            // the panel has been destroyed.
            RunUntil(() => !panel);
            Assert.Equal("MainScene", Scene);
        }

        [Fact]
        public void CollectingAFinishedChallengeGoesToTheRewards()
        {
            StartToMainScene();
            // Both ids set to 1 with three wins means the challenge is finished, so only collect
            // is offered.
            Player.ChallengeDesignId = Player.LastChallengeDesignId = 1;
            Player.ChallengeWins = 3;
            ChallengeMenuPanel panel = OpenMenu();
            Assert.Equal(new[] { false, false, true }, new[] { panel.joinButton.activeSelf, panel.matchButton.activeSelf, panel.collectButton.activeSelf });
            Click(panel.collectButton);
            RunUntil(() => Scene == "RewardCollectionScene");
            // Collecting resets ChallengeDesignId, wins and losses to 0 but keeps
            // LastChallengeDesignId at 1.
            Assert.Equal(new[] { 0, 1, 0, 0 }, new[] { Player.ChallengeDesignId, Player.LastChallengeDesignId, Player.ChallengeWins, Player.ChallengeLosses });
            Assert.Equal(1, RewardCollectionSceneController.currentChallenge.ChallengeDesignId);
            Assert.True(Downloaded("sprites/scratch_card.png"));
        }

        [Fact]
        public void ThePlayersStateChoosesJoinMatchOrCollect()
        {
            StartToMainScene();
            // Maps the visible button to a name, testing join first, then match, then collect.
            Func<ChallengeMenuPanel, string> shown = p => p.joinButton.activeSelf ? "Join" : p.matchButton.activeSelf ? "Match" : p.collectButton.activeSelf ? "Collect" : "";
            Player.LastChallengeDesignId = 1;
            ChallengeMenuPanel panel = OpenMenu();
            Assert.Equal("Join", shown(panel));
            // Because LastChallengeDesignId is 1, this entry costs the fee of 10.
            Assert.Equal(new[] { "10", "Entry fee" }, new[] { panel.joinButtonText.text, panel.joinInfoText.text });
            Assert.True(panel.joinCostIcon.activeSelf);
            Player.ChallengeDesignId = 1;
            // Two wins and two losses are still under the limits, so match is shown. A third loss
            // reaches the limit and switches to collect.
            Player.ChallengeWins = 2;
            Player.ChallengeLosses = 2;
            Assert.Equal("Match", shown(OpenMenu()));
            Player.ChallengeLosses = 3;
            Assert.Equal("Collect", shown(OpenMenu()));
            // Design 2 has different limits: 2 wins out of 5 still leaves room, but 3 losses out
            // of 2 exceeds the limit, so collect is shown.
            Player.ChallengeDesignId = 2;
            panel = OpenMenu();
            Assert.Equal(new[] { "Collect", "Spring Cup", "2/5", "3/2" }, new[] { shown(panel), panel.titleText.text, panel.winParameterText.text, panel.loseParameterText.text });
        }

        [Fact]
        public void AnEntryFeeNeedsTheStarbux()
        {
            StartToMainScene();
            Player.LastChallengeDesignId = 1;
            // 5 credits is below the fee of 10, so join opens the option panel and nothing is
            // written on the server.
            Player.Credits = 5;
            ChallengeMenuPanel panel = OpenMenu();
            Click(panel.joinButton);
            Assert.True(UI.optionPanel.gameObject.activeSelf);
            Assert.Equal("Not enough Starbux", UI.optionPanel.titleText.text);

            Assert.Null(ServerUser(Player.Id, "ChallengeDesignId"));

            Player.Credits = 500;
            // The server also needs LastChallengeDesignId 1 before it charges the fee: 500 - 10 =
            // 490, which is checked on both sides.
            SetOnServer("Users", "Id", Player.Id, "LastChallengeDesignId", 1);
            Click(panel.joinButton);
            RunUntil(() => panel.matchButton.activeSelf);
            Assert.Equal(new[] { "1", "490" }, new[] { ServerUser(Player.Id, "ChallengeDesignId"), ServerUser(Player.Id, "Credits") });
            Assert.Equal(490, Player.Credits);
        }

        [Fact]
        public void AWaitingPlayerIsMatchedThroughThePushServiceWithTheChatNeverOpened()
        {
            StartToMainScene();
            SetOnServer("Users", "Id", 108, "ChallengeDesignId", 0); // the seeded opponent is away: a match request waits in the queue
            ChallengeMenuPanel panel = Joined();
            Click(panel.matchButton);
            RunUntil(() => ServerUser(Player.Id, "MatchingChallengeDesignId") == "1");

            // A second client logs in over HTTP by device key, joins challenge 1 and creates the
            // battle itself with form posts. The waiting player's client can learn of that battle
            // only through the push service, since its chat was never opened.
            HttpClient http = new HttpClient();
            Func<string, string, XElement> post = (path, form) => XElement.Parse(http.PostAsync("http://" + Server + "/" + path, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result);
            string token = "accessToken=" + post("UserService/DeviceLogin", "deviceKey=rival").Element("UserLogin").Attribute("accessToken").Value;
            post("ChallengeService/JoinChallenge", "challengeDesignId=1&" + token);
            int battleId = (int)post("ChallengeService/CreateChallengeBattle", "challengeDesignId=1&" + token).Element("Battle").Attribute("BattleId");

            RunUntil(() => panel.player1ProgressSlider.value == 100);
            Assert.Equal(battleId, SingletonManager<BattleManager>.Instance.currentBattle.BattleId);
            Assert.Equal("rival", ServerUser(SingletonManager<BattleManager>.Instance.currentBattle.DefendingUser.Id, "DeviceKey"));
            // The rival reports 100% loading through the service, and the player's client then
            // goes on to BattleScene.
            post("ChallengeService/UpdateChallengeLoading", "battleId=" + battleId + "&percent=100&" + token);
            RunUntil(() => Scene == "BattleScene");
        }
    }
}
