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

        static AdventureSceneUIManager Ui => TempSingleton<AdventureSceneUIManager>.Instance;
        static AdventureSceneController Game => Ui.gameManager;
        static CharacterEntity Crew(string name) => Game.playerCharacterEntities.Concat(Game.enemyCharacterEntities).First(c => c.Character.CharacterName == name);
        static bool InMainScene => Scene == "MainScene";
        static string[] Outcomes => Seed("Battles").Elements().Where(b => (int?)b.Attribute("AttackingUserId") == Player.Id).Select(b => (string)b.Attribute("Outcome")).ToArray();

        // A level-40 Star Admiral: one hit fells any seeded enemy, and it acts about ten times as often.
        static readonly XElement Admiral = NewCrew("Zed", 4, 40, 0);

        void Enter(params XElement[] crew)
        {
            StartWith(crew);
            AdventureSceneController.missionBattle = PSObject.Deserialize<Battle>(Seed("Battles").Elements().First(b => b.Attribute("MissionDesignId") != null).ToString());
            UI.GoToScene("AdventureScene");
            RunUntil(() => Ui != null && Ui.adventureStartPanel.activeSelf);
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
            RunUntil(() => Ui.commandsPanel.activeSelf || Ui.endPanel.activeSelf);
            return Ui.currentTurnCharacter;
        }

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
            Assert.Equal("SELECT CREW TO START", Ui.startAdventureButtonText.text);
            Pick("Ava");
            Assert.Contains(Crew("Ava"), Game.battleCharacterEntities);
            Assert.Same(Game.playerCrewLayer.transform, Crew("Ava").transform.parent);
            Assert.Equal("START (1/3) CREW)", Ui.startAdventureButtonText.text);
            Pick("Ava");
            Assert.Same(Ui.inventoryCharacterList.transform, Crew("Ava").transform.parent);
            Assert.Equal("SELECT CREW TO START", Ui.startAdventureButtonText.text);

            Hold(Crew("Hero"), true);
            Assert.True(Ui.playerCrewProfilePanel.gameObject.activeSelf);
            Assert.Equal("ATK: 4.2", Ui.playerCrewProfilePanel.atkText.text);
            Hold(Crew("Hero"), false);
            Assert.False(Ui.playerCrewProfilePanel.gameObject.activeSelf);
            Hold(Crew("Raider"), true);
            Assert.Equal("???", Ui.enemyCrewProfilePanel.nameText.text);
            Assert.False(Crew("Raider").nameText.gameObject.activeSelf);
            Hold(Crew("Raider"), false);

            Click(Ui.characterSortButton);
            Assert.Equal("HP", Ui.characterSortText.text);
            Assert.Equal("Cyra", Ui.inventoryCharacterList.transform.GetChild(0).GetComponent<CharacterEntity>().Character.CharacterName);
        }

        [Fact]
        public void ScanningSpendsTwoStarbuxAndRevealsTheEnemies()
        {
            Enter();
            int credits = ServerCredits;
            Assert.True(Ui.scanButton.GetComponent<Button>().interactable);
            Click(Ui.scanButton);
            Assert.True(Ui.scanEffect.activeSelf);
            RunUntil(() => ServerCredits == credits - 2 && !Ui.scanEffect.activeSelf);
            Assert.False(Ui.scanButton.GetComponent<Button>().interactable);
            Assert.True(Crew("Raider").nameText.gameObject.activeSelf);
            Hold(Crew("Raider"), true);
            Assert.Equal("Raider", Ui.enemyCrewProfilePanel.nameText.text);
            Assert.Equal("ATK: 2", Ui.enemyCrewProfilePanel.atkText.text);
        }

        [Fact]
        public void CrewFightByCommandsAndEnemiesStrikeBack()
        {
            Enter();
            Pick("Ava", "Bram", "Cyra");
            Click(Ui.startAdventureButton);
            Assert.True(Game.battleStarted);
            CharacterEntity attacker = NextTurn();
            Assert.Equal(attacker.Character.CharacterName, Ui.playerCrewProfilePanel.nameText.text);
            Click(Ui.attackCommandButton);
            Assert.Equal("Select Attack Target", Ui.selectTargetInstructionText.text);
            CharacterEntity raider = Crew("Raider");
            Tap(raider.container);
            RunUntil(() => raider.Hp < raider.MaxHp);
            Assert.Equal(raider.MaxHp - (float)attacker.Character.currentStats.ATK, raider.Hp, 3);

            CharacterEntity defender = NextTurn();
            Click(Ui.defendCommandButton);
            Assert.Same(defender, Game.playerDefender);
            bool hpShown = false;
            while (!hpShown)
            {
                CharacterEntity crew = NextTurn();
                hpShown = crew.Hp < crew.MaxHp && Ui.playerCrewProfilePanel.hpText.text == string.Format("HP: {0:0.#}/{1:0.#}", crew.Hp, crew.MaxHp);
                Click(Ui.waitCommandButton);
            }
        }

        [Fact]
        public void FellingAllEnemiesShowsVictoryAndGivesTheMissionRewards()
        {
            Enter(Admiral);
            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            int minerals = int.Parse(OnServer("Items", "ItemId", ship.MineralItem.ItemId, "Quantity"));
            int credits = ServerCredits;
            Pick("Zed");
            Click(Ui.startAdventureButton);
            while (NextTurn() != null)
            {
                Click(Ui.attackCommandButton);
                Tap(Game.enemyCharacterEntities.First(e => e.IsAlive).container);
            }
            Assert.True(Ui.victoryPanel.activeSelf);
            RunUntil(() => Ui.victoryRewardsStarbuxText.text == "1");
            Assert.Equal("200", Ui.victoryRewardsMineralText.text);
            Assert.Equal("100", Ui.victoryRewardsGasText.text);
            Assert.False(Ui.victoryRewardsTrophyPanel.activeSelf);
            RunUntil(() => Ui.victoryRewardsMineralPanel.transform.childCount == 0);
            Assert.Equal(new[] { "AttackerWon" }, Outcomes);
            Assert.Equal(minerals + 200, int.Parse(OnServer("Items", "ItemId", ship.MineralItem.ItemId, "Quantity")));
            Assert.Equal(credits + 1, ServerCredits);
            RunUntil(() => Ui.gameOverButton.activeSelf);
            Click(Ui.gameOverButton);
            RunUntil(() => InMainScene && Ui == null);
        }

        [Fact]
        public void LosingAllCrewShowsDefeat()
        {
            Enter();
            Pick("Ava");
            Click(Ui.startAdventureButton);
            while (NextTurn() != null)
            {
                Click(Ui.waitCommandButton);
            }
            Assert.True(Ui.defeatPanel.activeSelf);
            Assert.Equal("ALL CREW ARE KIA, LETS REGROUP AND TRY AGAIN!", Ui.defeatText.GetComponent<Text>().text);
            RunUntil(() => Outcomes.Length == 1);
            Assert.Equal("DefenderWon", Outcomes[0]);
        }

        [Fact]
        public void SurrenderAndEscapeEndTheBattleAndReturnToMainScene()
        {
            Enter(Admiral);
            Click(Ui.surrenderButton);
            RunUntil(() => InMainScene && Outcomes.Length == 1);
            Assert.Equal("DefenderWon", Outcomes[0]);

            // Escape is tried in every turn until one fails in an enemy's turn: a failure ends only the player's own turn.
            bool failedInEnemyTurn = false;
            while (!failedInEnemyTurn)
            {
                UI.GoToScene("AdventureScene");
                RunUntil(() => Ui != null && Ui.adventureStartPanel.activeSelf);
                Pick("Ava");
                Click(Ui.startAdventureButton);
                while (!Configuration.sceneTransitioning)
                {
                    RunUntil(() => Ui.commandsPanel.activeSelf || Ui.currentTurnCharacter?.manualTargeting == false);
                    CharacterEntity acting = Ui.currentTurnCharacter;
                    Click(Ui.escapeButton);
                    if (!Configuration.sceneTransitioning)
                    {
                        Assert.Same(acting.manualTargeting ? null : acting, Ui.currentTurnCharacter);
                        Assert.False(Ui.commandsPanel.activeSelf);
                        failedInEnemyTurn |= !acting.manualTargeting;
                    }
                }
                RunUntil(() => InMainScene && Ui == null);
            }
            RunUntil(() => Outcomes.Length > 1 && Outcomes.Skip(1).All(o => o == "Escaped"));
        }

        [Fact]
        public void RulesThreeCrewAtMostTurnsByActionTimerAndDefenderTakesHalfDamage()
        {
            Enter(Admiral);
            Pick("Ava", "Bram", "Cyra", "Zed");
            Assert.DoesNotContain(Crew("Zed"), Game.battleCharacterEntities);
            Assert.Equal("START (3/3) CREW)", Ui.startAdventureButtonText.text);
            Pick("Ava", "Zed");
            Click(Ui.startAdventureButton);

            CharacterEntity zed = Crew("Zed"), bram = Crew("Bram");
            Assert.Same(zed, NextTurn());
            Click(Ui.waitCommandButton);
            Assert.Same(zed, NextTurn());
            Click(Ui.defendCommandButton);
            Assert.Same(zed, NextTurn());
            Assert.Equal("Return", Ui.defendCommandText.text);

            float zedHp = zed.Hp, bramHp = bram.Hp;
            Game.MoveCharacterToAttackTarget(Crew("Raider"), zed);
            Game.MoveCharacterToAttackTarget(Crew("Raider"), bram);
            RunUntil(() => zed.Hp < zedHp && bram.Hp < bramHp);
            Assert.Equal(1f, zedHp - zed.Hp, 3);
            Assert.Equal(2f, bramHp - bram.Hp, 3);
        }
    }
}
