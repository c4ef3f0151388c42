/*
 * Runs a turn-based adventure battle between the player's crew and the crew parsed from the static
 * missionBattle, which must be set before the scene starts. Start builds entities for both sides,
 * and the player picks up to three crew to join battleCharacterEntities. StartAdventure turns on
 * Update, which counts down each living fighter's action timer and hands the most overdue fighter
 * to the UI manager. Attacks run as coroutines that apply damage, report the turn done and check
 * for a win or loss. Every ending goes through FinalizeBattle, which sets battleEnded to stop
 * Update and posts the outcome to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    public class AdventureSceneController : MonoBehaviour
    {
        /// <summary>
        /// This is static so the previous scene can set it before this scene loads. Start reads its
        /// DefendingShipXml and MissionDesignId.
        /// </summary>
        public static Battle missionBattle;
        public bool battleStarted;
        public bool enemiesScanned;
        public List<CharacterEntity> playerCharacterEntities = new List<CharacterEntity>();
        public List<CharacterEntity> enemyCharacterEntities = new List<CharacterEntity>();
        /// <summary>
        /// Fighters taking part in the battle: every enemy from Start, plus the player crew added
        /// by AddCrewToBattle. Everywhere in this class, a player fighter and an enemy are told
        /// apart by whether Character.ship is null.
        /// </summary>
        public List<CharacterEntity> battleCharacterEntities = new List<CharacterEntity>();
        /// <summary>
        /// The crew member who takes half damage. It is cleared when it dies or when it is chosen
        /// again in SetCharacterToDefend.
        /// </summary>
        public CharacterEntity playerDefender;
        public MissionEvent Event;
        public AdventureSceneUIManager uiManager;
        public GameObject playerCrewLayer;
        public GameObject enemyCrewLayer;
        /// <summary>
        /// Set by FinalizeBattle. It stops Update from scheduling any more turns.
        /// </summary>
        private bool battleEnded;

        private void Start()
        {
            uiManager.InitializeUI();
            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            // Player crew get their ship set before CreateEntity runs, so CreateEntity and every
            // later side test see them as player-owned.
            foreach (Character character in ship.Characters.ToArray())
            {
                character.ship = ship;
                playerCharacterEntities.Add(CreateEntity(character, uiManager.inventoryCharacterList.transform));
            }
            // Enemies parsed from the defending ship's XML have no ship set, which marks them as
            // enemies. Their name and level stay hidden until RevealEnemies runs.
            foreach (Character character in PSObject.DeserializeList<Character>(missionBattle.DefendingShipXml, "Character"))
            {
                CharacterEntity enemy = CreateEntity(character, enemyCrewLayer.transform);
                enemy.nameText.gameObject.SetActive(false);
                enemy.levelText.gameObject.SetActive(false);
                enemyCharacterEntities.Add(enemy);
                battleCharacterEntities.Add(enemy);
            }
            Arrange(enemyCharacterEntities);
            // Find returns null when no event matches this mission's design id.
            Event = SingletonManager<MissionManager>.Instance.missionEventList.Find(e => e.MissionDesignId == missionBattle.MissionDesignId);
            uiManager.SortCrewList();
            uiManager.UpdateAdventureStartPanel();
            uiManager.CrewCreated();
        }

        private CharacterEntity CreateEntity(Character character, Transform parent)
        {
            CharacterEntity entity = CharacterEntity.Create(character, parent, uiManager.CrewMouseEvent);
            // The side is decided by whether a ship is set. Player entities get manual targeting
            // and green markings, and enemies get red.
            bool player = character.ship != null;
            entity.gameObject.AddComponent<CanvasGroup>();
            entity.manualTargeting = player;
            for (int i = 0; i < 2; i++)
            {
                ShipEntity.CreateChild("CirclePart" + i, entity.groundCircle.transform, false).AddComponent<Image>();
            }
            entity.groundCircle.SetActive(true);
            entity.SetBorderState(true);
            entity.SetCharacterPartBorderColor(player ? CharacterPartBorderColor.Green : CharacterPartBorderColor.Red);
            entity.SetGroundCircleColor(player ? Color.green : Color.red);
            entity.ApplyGroupColor();
            return entity;
        }

        private void Arrange(List<CharacterEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                // Stacks entities downward, two cells apart: index 0 sits at y 0, and index 2 sits
                // at y -4 × CellSize.
                entities[i].transform.localPosition = new Vector3(0f, -i * RoomEntity.CellSize * 2f, 0f);
            }
        }

        private List<CharacterEntity> PlayerCrewInBattle()
        {
            return battleCharacterEntities.FindAll(c => c.Character.ship != null);
        }

        public void AddCrewToBattle(CharacterEntity characterEntity)
        {
            // The player side is capped at three. A fourth request is ignored, but the start panel
            // is still refreshed.
            if (PlayerCrewInBattle().Count < 3)
            {
                battleCharacterEntities.Add(characterEntity);
                characterEntity.transform.SetParent(playerCrewLayer.transform, false);
                Arrange(PlayerCrewInBattle());
            }
            uiManager.UpdateAdventureStartPanel();
        }

        public void RemoveCrewFromBattle(CharacterEntity characterEntity)
        {
            battleCharacterEntities.Remove(characterEntity);
            // Remove does nothing when the entity is absent. The remaining player crew are then
            // restacked so they leave no gap.
            Arrange(PlayerCrewInBattle());
            uiManager.UpdateAdventureStartPanel();
        }

        public void StartAdventure()
        {
            battleStarted = true;
            // Each fighter's timer is restarted, so turn order begins fresh once Update starts
            // counting.
            foreach (CharacterEntity characterEntity in battleCharacterEntities.ToArray())
            {
                characterEntity.AdventureRestartActionTimer();
            }
        }

        private void Update()
        {
            // Only one turn runs at a time. While the UI has a current turn character, all timers
            // stay frozen.
            if (!battleStarted || battleEnded || uiManager.currentTurnCharacter != null)
            {
                return;
            }
            // All living fighters count down together. Among those at or below zero, the lowest
            // timer takes the turn. Example: with timers of -0.1 and -0.4, the second fighter
            // acts, and the first keeps counting down until it is picked on a later frame.
            CharacterEntity next = null;
            foreach (CharacterEntity characterEntity in battleCharacterEntities.ToArray())
            {
                if (characterEntity.IsAlive)
                {
                    characterEntity.actionTimer -= Time.deltaTime;
                    if (characterEntity.actionTimer <= 0f && (next == null || characterEntity.actionTimer < next.actionTimer))
                    {
                        next = characterEntity;
                    }
                }
            }
            if (next != null)
            {
                uiManager.RunAdventureTurn(next);
            }
        }

        public void GiveCharacterRandomCommand(CharacterEntity characterEntity)
        {
            // Targets are living fighters on the other side, found by comparing whether each
            // side's ship is null. With no target, or on one roll in four (Range(0,4) returns 0 to
            // 3), the fighter waits. Otherwise it attacks a target chosen at random with equal
            // odds.
            List<CharacterEntity> targets = battleCharacterEntities.FindAll(c => c.IsAlive && (c.Character.ship == null) != (characterEntity.Character.ship == null));
            if (targets.Count == 0 || UnityEngine.Random.Range(0, 4) == 0)
            {
                characterEntity.AdventureWaitAction();
            }
            else
            {
                MoveCharacterToAttackTarget(characterEntity, targets[UnityEngine.Random.Range(0, targets.Count)]);
            }
        }

        public void MoveCharacterToAttackTarget(CharacterEntity attacker, CharacterEntity target)
        {
            StartCoroutine(Attack(attacker, target));
        }

        private IEnumerator Attack(CharacterEntity attacker, CharacterEntity target)
        {
            // The home position is saved as a local position because the return tween uses
            // islocal, while the outward tween moves to the target's world position.
            Vector3 home = attacker.container.transform.localPosition;
            iTween.MoveTo(attacker.container, iTween.Hash("position", target.transform.position, "time", 0.25f));
            // The wait of 0.3 s is a little longer than the 0.25 s tween, so the damage lands
            // after the attacker arrives.
            yield return new WaitForSeconds(0.3f);
            float damage = (float)attacker.Character.currentStats.ATK;
            // Damage equals the attacker's ATK, halved against the player's defender, and HP is
            // clamped at zero. Example: ATK 10 against a defender with 3 HP gives max(0, 3 - 5) =
            // 0.
            target.Hp = Math.Max(0f, target.Hp - (target == playerDefender ? damage / 2f : damage));
            target.SetBarState(true);
            // The bar width is the fraction of HP left, so 3 of 12 HP scales it to 0.25.
            target.bar.transform.localScale = new Vector3(target.Hp / target.MaxHp, 1f, 1f);
            if (target.Hp <= 0f)
            {
                target.IsAlive = false;
                target.image.color = Color.gray;
                if (target == playerDefender)
                {
                    playerDefender = null;
                }
            }
            // An open profile panel is refreshed only if it shows the character just hit.
            if (uiManager.playerCrewProfilePanel.character == target.Character)
            {
                uiManager.ShowPlayerCrewInfo(target);
            }
            if (uiManager.enemyCrewProfilePanel.character == target.Character)
            {
                uiManager.ShowEnemyCrewInfo(target);
            }
            iTween.MoveTo(attacker.container, iTween.Hash("position", home, "time", 0.25f, "islocal", true));
            yield return new WaitForSeconds(0.3f);
            // The turn is released before the outcome check. The enemy side is checked first: if
            // every enemy is down, it is a victory with zero rewards shown. Otherwise, if every
            // player crew member in the battle is down, it is a defeat.
            uiManager.CharacterActionDone(attacker);
            if (!enemyCharacterEntities.Exists(c => c.IsAlive))
            {
                FinalizeBattle(OutcomeType.AttackerWon);
                uiManager.ShowVictory();
                uiManager.AnimateVictoryRewards(0, 0);
            }
            else if (!PlayerCrewInBattle().Exists(c => c.IsAlive))
            {
                FinalizeBattle(OutcomeType.DefenderWon);
                uiManager.ShowDefeat();
            }
        }

        public void SetCharacterToDefend(CharacterEntity characterEntity)
        {
            // Choosing the current defender again clears the role, and choosing another crew
            // member moves it, so at most one defender exists.
            playerDefender = playerDefender == characterEntity ? null : characterEntity;
            uiManager.CharacterActionDone(characterEntity);
        }

        public void RevealEnemies()
        {
            enemiesScanned = true;
            foreach (CharacterEntity enemy in enemyCharacterEntities.ToArray())
            {
                enemy.nameText.gameObject.SetActive(true);
                enemy.levelText.gameObject.SetActive(true);
            }
        }

        public void AttemptEscape()
        {
            CharacterEntity characterEntity = uiManager.currentTurnCharacter;
            uiManager.HideCommandsPanel();
            uiManager.HidePlayerCrewInfo();
            // Escape succeeds on a 50% roll (Range(0,2) gives 0 or 1) and leaves the scene. On a
            // failed roll, only a manually controlled character's turn is ended here.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                FinalizeBattle(OutcomeType.Escaped);
                ReturnToMainScene();
            }
            else if (characterEntity != null && characterEntity.manualTargeting)
            {
                uiManager.CharacterActionDone(characterEntity);
            }
        }

        public void FinalizeBattle(OutcomeType outcome)
        {
            // battleEnded is set before the request, so Update stops at once whatever the server
            // returns. Errors are only logged.
            battleEnded = true;
            WWWForm form = new WWWForm();
            form.AddField("battleId", missionBattle.BattleId);
            form.AddField("outcome", outcome.ToString());
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            SingletonManager<ShipManager>.Instance.PostShipAction("/BattleService/FinalizeBattle", form, error =>
            {
                if (error != null)
                {
                    Debug.LogWarning("FinalizeBattle: " + error.Message);
                }
            });
        }

        public void ReturnToMainScene()
        {
            // Configuration.sceneTransitioning stops a second transition from starting while one
            // is under way.
            if (!Configuration.sceneTransitioning)
            {
                StartCoroutine(ReturnToMainSceneCoroutine());
            }
        }

        private IEnumerator ReturnToMainSceneCoroutine()
        {
            Configuration.sceneTransitioning = true;
            MainSceneController.noWarpAnimation = true;
            // The main scene loads additively with activation held back while the UI fades for 0.5
            // s. The pending operation is then passed to SharedManager.ChangeScene.
            AsyncOperation operation = SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive);
            operation.allowSceneActivation = false;
            uiManager.FadeUILayers(0.5f);
            yield return new WaitForSeconds(0.5f);
            Singleton<SharedManager>.Instance.ChangeScene("MainScene", operation);
        }
    }
}
