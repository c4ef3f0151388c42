/*
 * Drives the adventure battle scene as a player would, by tapping and clicking its UI, and checks
 * both what its panels show and what the server holds afterwards. Every test starts through Enter,
 * which seeds the player with any extra crew, hands the first server battle that carries a
 * MissionDesignId to AdventureSceneController.missionBattle, opens the scene and waits for its
 * start panel. Pick toggles crew in and out of the line-up. NextTurn waits until the player must
 * act or the battle has ended. Hold gives a long press on a crew member.
 */
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class AdventureTests : GameTest
    {
        public AdventureTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Looked up again on every use, so it turns null once the scene is gone; the tests wait
        /// for that before ending.
        /// </summary>
        static AdventureSceneUIManager Adventure => TempSingleton<AdventureSceneUIManager>.Instance;
        static AdventureSceneController Game => Adventure.gameManager;
        /// <summary>
        /// Searches the player's crew first and then the enemies, by character name. First throws
        /// when no character has the name, which fails the test.
        /// </summary>
        static CharacterEntity Crew(string name) => Game.playerCharacterEntities.Concat(Game.enemyCharacterEntities).First(c => c.Character.CharacterName == name);
        static bool InMainScene => Scene == "MainScene";
        /// <summary>
        /// Gives, in the server's order, the outcomes of the battles whose attacker is the player.
        /// A battle without AttackingUserId casts to null and never matches.
        /// </summary>
        static string[] Outcomes => OnServer("Battles").Elements().Where(b => (int?)b.Attribute("AttackingUserId") == Player.Id).Select(b => (string)b.Attribute("Outcome")).ToArray();

        // A level-40 Star Admiral: one hit fells any seeded enemy, and it acts about ten times as often.
        static readonly XElement Admiral = NewCrew("Zed", 4, 40, 0);

        void Enter(params XElement[] crew)
        {
            StartWith(crew);
            // The server's battle element is turned back into XML text and deserialized into a
            // Battle. It is set in the static field before the scene is opened.
            AdventureSceneController.missionBattle = PSObject.Deserialize<Battle>(OnServer("Battles").Elements().First(b => b.Attribute("MissionDesignId") != null).ToString());
            UI.GoToScene("AdventureScene");
            // Waits until the scene's manager exists and its start panel is active, so crew can be
            // picked next.
            RunUntil(() => Adventure != null && Adventure.adventureStartPanel.activeSelf);
        }

        static void Pick(params string[] names)
        {
            foreach (string name in names)
            {
                Tap(Crew(name).container);
            }
        }

        static CharacterEntity NextTurn()
        {
            // Returns the current turn character. The loops below stop when it is null, treat that
            // as the end of the battle, and then check the end panels.
            RunUntil(() => Adventure.commandsPanel.activeSelf || Adventure.endPanel.activeSelf);
            return Adventure.currentTurnCharacter;
        }

        /// <summary>
        /// A press sleeps 600 ms of real time and then runs one Tick before returning, so the
        /// asserts that follow see the state after a press of that length. A release runs no Tick.
        /// </summary>
        static void Hold(CharacterEntity crew, bool press)
        {
            EventTrigger trigger = crew.container.GetComponent<EventTrigger>();
            if (press)
            {
                trigger.OnPointerDown(new PointerEventData());
                Thread.Sleep(600);
                StandIn.Tick();
            }
            else
            {
                trigger.OnPointerUp(new PointerEventData());
            }
        }

        [Fact]
        public void TappingCrewPicksItForTheBattleAndHoldingShowsItsProfile()
        {
            Enter(NewCrew("Hero", 8, 5, 0));
            Assert.Equal("SELECT CREW TO START", Adventure.startAdventureButtonText.text);
            // Pick toggles. This first tap puts Ava into the battle line-up and under the player
            // crew layer. The second tap below moves her back to the inventory list and brings
            // back the prompt.
            Pick("Ava");
            Assert.Contains(Crew("Ava"), Game.battleCharacterEntities);
            Assert.Same(Game.playerCrewLayer.transform, Crew("Ava").transform.parent);
            Assert.Equal("START (1/3) CREW)", Adventure.startAdventureButtonText.text);
            Pick("Ava");
            Assert.Same(Adventure.inventoryCharacterList.transform, Crew("Ava").transform.parent);
            Assert.Equal("SELECT CREW TO START", Adventure.startAdventureButtonText.text);

            Hold(Crew("Hero"), true);
            Assert.True(Adventure.playerCrewProfilePanel.gameObject.activeSelf);
            Assert.Equal("ATK: 4.2", Adventure.playerCrewProfilePanel.atkText.text);
            Hold(Crew("Hero"), false);
            Assert.False(Adventure.playerCrewProfilePanel.gameObject.activeSelf);
            // The enemy has not been scanned yet, so its profile shows ??? and the name label
            // above it is hidden.
            Hold(Crew("Raider"), true);
            Assert.Equal("???", Adventure.enemyCrewProfilePanel.nameText.text);
            Assert.False(Crew("Raider").nameText.gameObject.activeSelf);
            Hold(Crew("Raider"), false);

            // One click switches the sort to HP, after which Cyra heads the inventory list.
            Click(Adventure.characterSortButton);
            Assert.Equal("HP", Adventure.characterSortText.text);
            Assert.Equal("Cyra", Adventure.inventoryCharacterList.transform.GetChild(0).GetComponent<CharacterEntity>().Character.CharacterName);
        }

        [Fact]
        public void ScanningSpendsTwoStarbuxAndRevealsTheEnemies()
        {
            Enter();
            int credits = ServerCredits;
            Assert.True(Adventure.scanButton.GetComponent<Button>().interactable);
            Click(Adventure.scanButton);
            Assert.True(Adventure.scanEffect.activeSelf);
            // Waits for two things at once: the server's credits exactly 2 below the value read
            // before the click, and the scan effect hidden again.
            RunUntil(() => ServerCredits == credits - 2 && !Adventure.scanEffect.activeSelf);
            // After one scan the button is no longer interactable, and the raider's real name and
            // its attack of 2 are shown.
            Assert.False(Adventure.scanButton.GetComponent<Button>().interactable);
            Assert.True(Crew("Raider").nameText.gameObject.activeSelf);
            Hold(Crew("Raider"), true);
            Assert.Equal("Raider", Adventure.enemyCrewProfilePanel.nameText.text);
            Assert.Equal("ATK: 2", Adventure.enemyCrewProfilePanel.atkText.text);
        }

        [Fact]
        public void CrewFightByCommandsAndEnemiesStrikeBack()
        {
            Enter();
            Pick("Ava", "Bram", "Cyra");
            Click(Adventure.startAdventureButton);
            Assert.True(Game.battleStarted);
            CharacterEntity attacker = NextTurn();
            Assert.Equal(attacker.Character.CharacterName, Adventure.playerCrewProfilePanel.nameText.text);
            Click(Adventure.attackCommandButton);
            Assert.Equal("Select Attack Target", Adventure.selectTargetInstructionText.text);
            CharacterEntity raider = Crew("Raider");
            Tap(raider.container);
            RunUntil(() => raider.Hp < raider.MaxHp);
            // The hit equals the attacker's ATK, compared to three decimals. For example, a raider
            // with MaxHp 10 hit with ATK 3 must be left at 7.
            Assert.Equal(raider.MaxHp - (float)attacker.Character.currentStats.ATK, raider.Hp, 3);

            CharacterEntity defender = NextTurn();
            Click(Adventure.defendCommandButton);
            Assert.Same(defender, Game.playerDefender);
            bool hpShown = false;
            // Passes each crew turn with Wait until the crew member whose turn it is has lost HP
            // and the profile shows it in the 0.# format, as in HP: 7.5/10.
            while (!hpShown)
            {
                CharacterEntity crew = NextTurn();
                hpShown = crew.Hp < crew.MaxHp && Adventure.playerCrewProfilePanel.hpText.text == string.Format("HP: {0:0.#}/{1:0.#}", crew.Hp, crew.MaxHp);
                Click(Adventure.waitCommandButton);
            }
        }

        [Fact]
        public void FellingAllEnemiesShowsVictoryAndGivesTheMissionRewards()
        {
            // Zed alone fights. The mineral count and the credits are read from the server first,
            // so the rewards can be checked as differences.
            Enter(Admiral);
            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            int minerals = int.Parse(OnServer("Items", "ItemId", ship.MineralItem.ItemId, "Quantity"));
            int credits = ServerCredits;
            Pick("Zed");
            Click(Adventure.startAdventureButton);
            // Each player turn attacks the first enemy still alive, until NextTurn gives null at
            // the end.
            while (NextTurn() != null)
            {
                Click(Adventure.attackCommandButton);
                Tap(Game.enemyCharacterEntities.First(e => e.IsAlive).container);
            }
            Assert.True(Adventure.victoryPanel.activeSelf);
            // Waits for the starbux reward text, then reads the other rewards: 200 minerals, 100
            // gas and no trophy panel.
            RunUntil(() => Adventure.victoryRewardsStarbuxText.text == "1");
            Assert.Equal("200", Adventure.victoryRewardsMineralText.text);
            Assert.Equal("100", Adventure.victoryRewardsGasText.text);
            Assert.False(Adventure.victoryRewardsTrophyPanel.activeSelf);
            // Waits until the mineral reward panel has no children left before checking the
            // server's totals.
            RunUntil(() => Adventure.victoryRewardsMineralPanel.transform.childCount == 0);
            Assert.Equal(new[] { "AttackerWon" }, Outcomes);
            // The server now holds exactly the shown rewards: minerals up by 200 and credits up by
            // 1.
            Assert.Equal(minerals + 200, int.Parse(OnServer("Items", "ItemId", ship.MineralItem.ItemId, "Quantity")));
            Assert.Equal(credits + 1, ServerCredits);
            RunUntil(() => Adventure.gameOverButton.activeSelf);
            Click(Adventure.gameOverButton);
            RunUntil(() => InMainScene && Adventure == null);
        }

        [Fact]
        public void LosingAllCrewShowsDefeat()
        {
            Enter();
            Pick("Ava");
            Click(Adventure.startAdventureButton);
            // With only Ava and every turn passed by Wait, the enemies win.
            while (NextTurn() != null)
            {
                Click(Adventure.waitCommandButton);
            }
            Assert.True(Adventure.defeatPanel.activeSelf);
            Assert.Equal("ALL CREW ARE KIA, LETS REGROUP AND TRY AGAIN!", Adventure.defeatText.GetComponent<Text>().text);
            // Waits until exactly one battle with the player as attacker is recorded, then expects
            // the defender to have won it.
            RunUntil(() => Outcomes.Length == 1);
            Assert.Equal("DefenderWon", Outcomes[0]);
        }

        [Fact]
        public void SurrenderAndEscapeEndTheBattleAndReturnToMainScene()
        {
            Enter(Admiral);
            // Surrender is clicked straight after Enter, with no crew picked. The scene returns to
            // MainScene and the server records the battle as DefenderWon.
            Click(Adventure.surrenderButton);
            RunUntil(() => InMainScene && Outcomes.Length == 1);
            Assert.Equal("DefenderWon", Outcomes[0]);

            // Escape is tried in every turn until one fails in an enemy's turn: a failure ends only the player's own turn.
            bool failedInEnemyTurn = false;
            while (!failedInEnemyTurn)
            {
                UI.GoToScene("AdventureScene");
                RunUntil(() => Adventure != null && Adventure.adventureStartPanel.activeSelf);
                Pick("Ava");
                Click(Adventure.startAdventureButton);
                // Each round runs until an escape succeeds and a scene transition starts; a failed
                // escape leaves the battle going.
                while (!Configuration.sceneTransitioning)
                {
                    // Waits for a player turn with commands shown or for an enemy's turn. The ==
                    // false test, not a negation, means a null turn character does not count as an
                    // enemy turn.
                    RunUntil(() => Adventure.commandsPanel.activeSelf || Adventure.currentTurnCharacter?.manualTargeting == false);
                    CharacterEntity acting = Adventure.currentTurnCharacter;
                    Click(Adventure.escapeButton);
                    if (!Configuration.sceneTransitioning)
                    {
                        // After a failed escape the expected turn holder is null when a player
                        // crew member was acting, and the same enemy when an enemy was acting.
                        Assert.Same(acting.manualTargeting ? null : acting, Adventure.currentTurnCharacter);
                        Assert.False(Adventure.commandsPanel.activeSelf);
                        failedInEnemyTurn |= !acting.manualTargeting;
                    }
                }
                RunUntil(() => InMainScene && Adventure == null);
            }
            // Outcomes[0] is the surrender. Every later battle must have ended as Escaped, since
            // each round ended with a successful escape.
            RunUntil(() => Outcomes.Length > 1 && Outcomes.Skip(1).All(o => o == "Escaped"));
        }

        [Fact]
        public void RulesThreeCrewAtMostTurnsByActionTimerAndDefenderTakesHalfDamage()
        {
            Enter(Admiral);
            // A fourth pick is refused: Zed stays out and the count stops at 3/3.
            Pick("Ava", "Bram", "Cyra", "Zed");
            Assert.DoesNotContain(Crew("Zed"), Game.battleCharacterEntities);
            Assert.Equal("START (3/3) CREW)", Adventure.startAdventureButtonText.text);
            // Both picks toggle: Ava leaves the line-up and Zed joins it, leaving Bram, Cyra and
            // Zed.
            Pick("Ava", "Zed");
            Click(Adventure.startAdventureButton);

            CharacterEntity zed = Crew("Zed"), bram = Crew("Bram");
            // Zed gets the first turn, and gets it again after Wait and after Defend.
            Assert.Same(zed, NextTurn());
            Click(Adventure.waitCommandButton);
            Assert.Same(zed, NextTurn());
            Click(Adventure.defendCommandButton);
            Assert.Same(zed, NextTurn());
            // While Zed is defending, the Defend button reads Return.
            Assert.Equal("Return", Adventure.defendCommandText.text);

            // The raider is sent at Zed and at Bram directly. With the raider's ATK of 2, Bram
            // loses 2 and Zed, who is defending, loses half of that: 1.
            float zedHp = zed.Hp, bramHp = bram.Hp;
            Game.MoveCharacterToAttackTarget(Crew("Raider"), zed);
            Game.MoveCharacterToAttackTarget(Crew("Raider"), bram);
            RunUntil(() => zed.Hp < zedHp && bram.Hp < bramHp);
            Assert.Equal(1f, zedHp - zed.Hp, 3);
            Assert.Equal(2f, bramHp - bram.Hp, 3);
        }
    }
}
