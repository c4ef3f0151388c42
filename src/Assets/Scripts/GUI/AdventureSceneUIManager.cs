/*
 * Drives the adventure scene's interface: crew inventory and selection before battle, turn-by-turn
 * command input during it, and the victory or defeat screens after it. The scene controller in
 * gameManager calls in at each stage: CrewCreated shows the inventory, RunAdventureTurn and
 * CharacterActionDone bracket each character's turn, and ShowVictory or ShowDefeat end the run.
 * Player input comes back through CrewMouseEvent and the button handlers, which call into the
 * controller to add crew, attack, defend, wait or escape. Shared state ties the two together,
 * chiefly currentTurnCharacter, selectedCharacter and lastCommand. The rest covers the error and
 * options dialogs, asset download progress and the enemy scan, which costs 2 credits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    /// <summary>
    /// Tied to one scene through the TempSingleton base; the public GameObject and Text fields are
    /// scene references and must be assigned before Awake and InitializeUI run.
    /// </summary>
    public class AdventureSceneUIManager : TempSingleton<AdventureSceneUIManager>
    {
        /// <summary>
        /// Scene controller that owns the crew lists, the battle flags and the battle actions; most
        /// handlers here read its state or forward to it.
        /// </summary>
        public AdventureSceneController gameManager;
        public GameObject uiLayer;
        public GameObject selectionLayer;
        public GameObject dummyPrefab;
        public GameObject backgroundBlocker;
        public GameObject notificationsBlocker;

        public GameObject errorPanel;
        public GameObject errorPanelConfirmButton;
        public Text errorTitleText;
        public Text errorMessageText;
        /// <summary>
        /// Callback stored by ShowErrorPanel and run by HideErrorPanel. Only one is held at a time,
        /// so a second ShowErrorPanel before closing replaces the first callback.
        /// </summary>
        private Action errorPanelCloseAction;

        public GameObject loadingPanel;
        public Text loadingText;
        /// <summary>
        /// Maps each downloading file name to its last reported percent (0–100); AnimateLoadingText
        /// sums these values to get overall progress.
        /// </summary>
        private Dictionary<string, int> fileProgressDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Number of files in the current download batch; AnimateLoadingText needs every file to
        /// reach 100 percent, a sum of 100 × this value.
        /// </summary>
        private int requiredDownload;
        private Action optionsPanelYesAction;

        public GameObject optionsPanel;

        public GameObject inventoryFrame;
        public GameObject characterSortButton;
        public Text characterSortText;

        public GameObject inventoryCharacterScroller;
        public GameObject inventoryCharacterList;

        public GameObject scanButton;
        public GameObject scanCostIcon;
        public Text scanCostText;
        public GameObject scanEffect;

        public GameObject adventureStartPanel;
        public GameObject startAdventureButton;
        public Text startAdventureButtonText;

        public GameObject surrenderButton;
        public Text surrenderButtonText;
        public Text adventureStartText;

        public GameObject commandsPanel;
        public GameObject escapeButton;
        public GameObject attackCommandButton;
        public GameObject defendCommandButton;
        public GameObject chargeCommandButton;
        public GameObject itemCommandButton;
        public GameObject waitCommandButton;
        /// <summary>
        /// Command picked in CommandClicked; a later click on an enemy in CrewMouseEvent reads it
        /// to decide what the chosen target is for.
        /// </summary>
        private AdventureCommandTypes lastCommand = AdventureCommandTypes.Wait;
        public Text escapeText;
        public Text attackCommandText;
        public Text defendCommandText;
        public Text chargeCommandText;
        public Text itemCommandText;
        public Text waitCommandText;

        public GameObject selectTargetPanel;
        public Text selectTargetInstructionText;

        /// <summary>
        /// Character whose turn is running, set by RunAdventureTurn and cleared by
        /// CharacterActionDone; null between turns and before the battle.
        /// </summary>
        public CharacterEntity currentTurnCharacter;
        /// <summary>
        /// Character under a pointer press, from PointerDown to PointerUp; RunAdventureTurn checks
        /// it so it does not replace an info panel the player is holding open.
        /// </summary>
        public CharacterEntity selectedCharacter;
        public CrewMiniProfilePanel playerCrewProfilePanel;
        public CrewMiniProfilePanel enemyCrewProfilePanel;
        /// <summary>
        /// Placeholder portrait shown for enemies while gameManager.enemiesScanned is false.
        /// </summary>
        private Sprite defaultProfileSprite;
        private SortType _currentSort;

        public SortType CurrentSort
        {
            get { return _currentSort; }
            set
            {
                // Values from 0 up to SortType.WPN are kept as they are. Anything past WPN wraps
                // to enum value 0, and a negative value also ends at 0 through Mathf.Max. So when
                // NextSortCrew adds 1 to WPN, the sort cycles back to value 0.
                _currentSort = (SortType)Mathf.Max(0, (int)value <= (int)SortType.WPN ? (int)value : 0);
            }
        }

        public GameObject endPanel;

        public GameObject victoryPanel;
        public GameObject defeatPanel;

        public GameObject victoryImage;
        public GameObject defeatImage;

        public GameObject victoryRewardsBonusPanel;
        public GameObject victoryRewardsBonusIcon;

        public GameObject victoryRewardsStarbuxPanel;
        public GameObject victoryRewardsMineralPanel;
        public GameObject victoryRewardsGasPanel;
        public GameObject victoryRewardsTrophyPanel;

        public GameObject victoryRewardsStarbuxIcon;
        public GameObject victoryRewardsMineralIcon;
        public GameObject victoryRewardsGasIcon;
        public GameObject victoryRewardsTrophyIcon;

        public Text victoryRewardsStarbuxText;
        public Text victoryRewardsMineralText;
        public Text victoryRewardsGasText;
        public Text victoryRewardsTrophyText;
        public Text victoryRewardsStarbuxBonusText;
        public Text victoryRewardsMineralBonusText;
        public Text victoryRewardsGasBonusText;
        public Text victoryRewardsTrophyBonusText;

        public GameObject defeatText;
        public GameObject gameOverButton;

        public GameObject prefab;
        private SharedManager sharedManager;

        public GameObject mouseObject;
        /// <summary>
        /// Press length in seconds that splits a click from a hold: a shorter press counts as a
        /// click, and holding past it opens the character's info panel.
        /// </summary>
        private double pressHoldTime = 0.5;
        private DateTime lastPressTime;
        private bool pressing;

        /// <summary>
        /// Caches the shared manager and labels the sort button. The UI layer is turned off only in
        /// play mode, and CrewCreated later fades it back in.
        /// </summary>
        void Awake()
        {
            sharedManager = Singleton<SharedManager>.Instance;
            if (Application.isPlaying)
            {
                uiLayer.SetActive(false);
            }

            characterSortText.text = LocalizationManager.Instance.GetLocalizedText(CurrentSort.ToString());
        }

        void Start()
        {

        }

        void Update()
        {
        }

        void OnEnable()
        {
            if (!Application.isPlaying)
            {
            }
        }

        /// <summary>
        /// Assigns every runtime sprite from the SpriteManager and localizes the fixed labels. Run
        /// this before the panels are shown, because the buttons and profile portraits have no
        /// sprites until then.
        /// </summary>
        public void InitializeUI()
        {
            sharedManager = Singleton<SharedManager>.Instance;
            // SetImageWithUnitySprite is called with either a true flag or false plus
            // Image.Type.Sliced; the sliced calls stretch frame sprites over buttons and panels of
            // any size.
            sharedManager.SetImageWithUnitySprite(characterSortButton.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("RoomStatesBar"), true);
            sharedManager.SetImageWithUnitySprite(inventoryFrame.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("conditionCellClick"), false, Image.Type.Sliced);
            sharedManager.SetImageWithUnitySprite(startAdventureButton.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("AdventureUI"), false, Image.Type.Sliced);
            sharedManager.SetImageWithUnitySprite(surrenderButton.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("AdventureUI_2"), false, Image.Type.Sliced);
            sharedManager.SetImageWithUnitySprite(scanCostIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconCash"), true);
            sharedManager.SetImageWithUnitySprite(victoryRewardsMineralIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconMineral"), true);
            sharedManager.SetImageWithUnitySprite(victoryRewardsGasIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconFuel"), true);
            sharedManager.SetImageWithUnitySprite(victoryRewardsTrophyIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconTrophy"), true);

            sharedManager.SetImageWithUnitySprite(scanButton.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("OpponentButton"), false, Image.Type.Sliced);
            // Gives the scan button separate sprites for its pressed and disabled states, so the
            // disabled look appears when ScanEnemies or CrewCreated leaves it non-interactable.
            sharedManager.SetImageSpriteStates(scanButton.GetComponent<Button>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("OpponentButtonActive"), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("OpponentButtonDisabled"));

            defaultProfileSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("ProfileDefault");
            sharedManager.SetImageWithUnitySprite(playerCrewProfilePanel.portrait.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("ProfileDefault"), true);
            sharedManager.SetImageWithUnitySprite(enemyCrewProfilePanel.portrait.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("ProfileDefault"), true);

            sharedManager.SetImageWithUnitySprite(victoryImage.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("victory"), true);
            sharedManager.SetImageWithUnitySprite(defeatImage.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("defeat"), true);

            sharedManager.SetImageWithUnitySprite(victoryRewardsBonusIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("PvP_Badge_Platinum+"), true);

            // Each label's text from the scene serves as its own lookup key, so these lines rely
            // on the untranslated text. A second call would look up the already translated text.
            startAdventureButtonText.text = LocalizationManager.Instance.GetLocalizedText(startAdventureButtonText.text);
            surrenderButtonText.text = LocalizationManager.Instance.GetLocalizedText(surrenderButtonText.text);
            adventureStartText.text = LocalizationManager.Instance.GetLocalizedText(adventureStartText.text);
            escapeText.text = LocalizationManager.Instance.GetLocalizedText(escapeText.text);
            attackCommandText.text = LocalizationManager.Instance.GetLocalizedText(attackCommandText.text);
            defendCommandText.text = LocalizationManager.Instance.GetLocalizedText(defendCommandText.text);
            chargeCommandText.text = LocalizationManager.Instance.GetLocalizedText(chargeCommandText.text);
            itemCommandText.text = LocalizationManager.Instance.GetLocalizedText(itemCommandText.text);
            waitCommandText.text = LocalizationManager.Instance.GetLocalizedText(waitCommandText.text);
            characterSortText.text = LocalizationManager.Instance.GetLocalizedText(CurrentSort.ToString());
            // The scan price shown on the button is written here as a literal 2, the same amount
            // that CrewCreated and ScanEnemies check and deduct.
            scanCostText.text = LocalizationManager.Instance.GetLocalizedText("Scan") + " 2";
        }

        /// <summary>
        /// Called once the crew entities exist. It opens the start panel, slides the inventory up
        /// and fades the UI layer in over 0.5 seconds.
        /// </summary>
        public void CrewCreated()
        {
            adventureStartPanel.SetActive(true);
            ShowInventory();
            sharedManager.FadePanel(uiLayer, 1f, 0.5f, true, 0f, true);

            // The scan button is enabled only when the user can pay the 2-credit scan. Otherwise
            // only the price turns red and the button keeps its interactable state from the scene.
            if (SingletonManager<UserManager>.Instance.user.Credits >= 2)
            {
                scanButton.GetComponent<Button>().interactable = true;
                scanCostText.color = Color.white;
            }
            else
            {
                scanCostText.color = Color.red;
            }
        }

        /// <summary>
        /// Handles pointer events from crew objects. PointerDown starts the hold timer, PointerUp
        /// ends the hold and restores the info panels, and PointerClick handles selection or
        /// targeting. Unity raises PointerUp before PointerClick, so pressing is already false when
        /// the click branch runs.
        /// </summary>
        public void CrewMouseEvent(GameObject crew, EventTriggerType type, PointerEventData data)
        {
            CharacterEntity characterEntity = crew.GetComponent<CharacterEntity>();
            switch (type)
            {
                case EventTriggerType.PointerClick:
                    // A click counts only if the press was shorter than pressHoldTime and the
                    // character is alive. A long press that opened an info panel is therefore not
                    // also taken as a click. For example, a release at 0.3 s is a click, and one
                    // at 0.7 s is not.
                    if ((DateTime.Now - lastPressTime).TotalSeconds < pressHoldTime && characterEntity.IsAlive) //check for a click
                    {
                        // Before the battle, a click toggles whether a player crew member (ship
                        // set) is in the battle, and clicks on enemies do nothing.
                        if (!gameManager.battleStarted)
                        {
                            if (characterEntity.Character.ship != null)
                            {
                                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                                if (gameManager.battleCharacterEntities.Contains(characterEntity))
                                {
                                    gameManager.RemoveCrewFromBattle(characterEntity);
                                }
                                else
                                {
                                    gameManager.AddCrewToBattle(characterEntity);
                                }
                                // The roster changed, so the inventory is rebuilt: SortCrewList
                                // lists only crew who are not in battle.
                                SortCrewList();
                            }
                        }
                        else //battle already started
                        {
                            // During the battle, a click only means something on an enemy (no
                            // ship) while the target selection panel is open; it closes targeting
                            // and then carries out the pending command.
                            if (characterEntity.Character.ship == null && selectTargetPanel.activeInHierarchy)
                            {
                                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                                HideSelectTargetPanel();
                                HidePlayerCrewInfo();
                                // Attack is the only command that takes a target; any other
                                // lastCommand leaves the click with no effect beyond closing the
                                // panels.
                                switch (lastCommand)
                                {
                                    case AdventureCommandTypes.Attack:
                                        gameManager.MoveCharacterToAttackTarget(currentTurnCharacter, characterEntity);
                                        break;
                                    default:
                                       break;
                                }
                            }
                        }
                    }
                    break;
                // Records the time and character of the press and starts the coroutine that opens
                // the info panel once the press outlasts pressHoldTime.
                case EventTriggerType.PointerDown:
                    lastPressTime = DateTime.Now;
                    pressing = true;
                    selectedCharacter = characterEntity;
                    StartCoroutine(CheckIfPressHold(characterEntity));
                    break;
                case EventTriggerType.PointerUp:
                    // Clearing pressing ends the CheckIfPressHold loop on its next frame, so a
                    // press released before 0.5 s never opens a panel.
                    pressing = false;

                    selectedCharacter = null;

                    // Before the battle, releasing a press simply hides whichever panel that
                    // character's side uses.
                    if (!gameManager.battleStarted)
                    {
                        if (characterEntity.Character.ship != null)
                        {
                            HidePlayerCrewInfo();
                        }
                        else
                        {
                            HideEnemyCrewInfo();
                        }
                    }
                    else if (characterEntity.Character.ship == null)
                    {
                        if (currentTurnCharacter != null && currentTurnCharacter.Character.ship == null)
                        {
                            ShowEnemyCrewInfo(currentTurnCharacter);
                        }
                        else
                        {
                            HideEnemyCrewInfo();
                        }
                    }
                    else
                    {
                        if (currentTurnCharacter != null && currentTurnCharacter.Character.ship != null)
                        {
                            ShowPlayerCrewInfo(currentTurnCharacter);
                        }
                        else
                        {
                            HidePlayerCrewInfo();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Polls once per frame while the press lasts. When the press passes pressHoldTime it opens
        /// the matching side's panel a single time and then exits.
        /// </summary>
        public IEnumerator CheckIfPressHold(CharacterEntity characterEntity)
        {
            bool infoPanelOpened = false;
            while (pressing && infoPanelOpened == false)
            {
                yield return null;
                // The strict greater-than pairs with the click test's less-than, so a press either
                // counts as a click or as a hold.
                if ((DateTime.Now - lastPressTime).TotalSeconds > pressHoldTime)
                {
                    infoPanelOpened = true;
                    if (characterEntity.Character.ship != null)
                    {
                        ShowPlayerCrewInfo(characterEntity);
                    }
                    else
                    {
                        ShowEnemyCrewInfo(characterEntity);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the player profile panel from the character and shows it. The panel's character
        /// field records who is on display, and RunAdventureTurn compares against it.
        /// </summary>
        public void ShowPlayerCrewInfo(CharacterEntity characterEntity)
        {
            sharedManager.SetImageWithUnitySprite(playerCrewProfilePanel.portrait.GetComponent<Image>(), characterEntity.Character.ProfileSprite, true);
            playerCrewProfilePanel.character = characterEntity.Character;

            playerCrewProfilePanel.nameText.text = characterEntity.Character.CharacterName;
            playerCrewProfilePanel.levelText.text = characterEntity.Character.Level.ToString();
            // Before the battle HP comes from the base stats, and during it from the entity's live
            // Hp. The "0.#" format keeps at most one decimal: Hp 12.46 of 20 shows as "HP:
            // 12.5/20", and a whole 20 shows as "20".
            playerCrewProfilePanel.hpText.text = String.Format("{0}: {1:0.#}/{2:0.#}", LocalizationManager.Instance.GetLocalizedText("HP"), gameManager.battleStarted == false ? characterEntity.Character.currentStats.HP : characterEntity.Hp, characterEntity.MaxHp);
            playerCrewProfilePanel.atkText.text = LocalizationManager.Instance.GetLocalizedText("ATK") + ": " + characterEntity.Character.currentStats.ATK;
            playerCrewProfilePanel.rprText.text = LocalizationManager.Instance.GetLocalizedText("RPR") + ": " + characterEntity.Character.currentStats.RPR;
            playerCrewProfilePanel.ablText.text = LocalizationManager.Instance.GetLocalizedText("ABL") + ": " + characterEntity.Character.currentStats.ABL;
            playerCrewProfilePanel.staText.text = LocalizationManager.Instance.GetLocalizedText("STA") + ": " + characterEntity.Character.currentStats.STA;
            playerCrewProfilePanel.pltText.text = LocalizationManager.Instance.GetLocalizedText("PLT") + ": " + characterEntity.Character.currentStats.PLT;
            playerCrewProfilePanel.shlText.text = LocalizationManager.Instance.GetLocalizedText("SHL") + ": " + characterEntity.Character.currentStats.SHL;
            playerCrewProfilePanel.engText.text = LocalizationManager.Instance.GetLocalizedText("ENG") + ": " + characterEntity.Character.currentStats.ENG;
            playerCrewProfilePanel.wpnText.text = LocalizationManager.Instance.GetLocalizedText("WPN") + ": " + characterEntity.Character.currentStats.WPN;

            playerCrewProfilePanel.gameObject.SetActive(true);
        }

        public void HidePlayerCrewInfo()
        {
            playerCrewProfilePanel.character = null;
            playerCrewProfilePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows enemy details only after a scan; before that every field is masked with "???" and
        /// the default portrait. The character is set either way, so panel comparisons still work
        /// for unscanned enemies.
        /// </summary>
        public void ShowEnemyCrewInfo(CharacterEntity characterEntity)
        {
            enemyCrewProfilePanel.character = characterEntity.Character;

            if (gameManager.enemiesScanned == true)
            {
                sharedManager.SetImageWithUnitySprite(enemyCrewProfilePanel.portrait.GetComponent<Image>(), characterEntity.Character.ProfileSprite, true);
                enemyCrewProfilePanel.nameText.text = characterEntity.Character.CharacterName;
                enemyCrewProfilePanel.levelText.text = characterEntity.Character.Level.ToString();
                // Uses plain string joining, not the player panel's "0.#" format, so a fractional
                // HP shows every decimal it has.
                enemyCrewProfilePanel.hpText.text = LocalizationManager.Instance.GetLocalizedText("HP") + ": " +
                 (gameManager.battleStarted == false
                     ? characterEntity.Character.currentStats.HP
                     : characterEntity.Hp) + "/" + characterEntity.MaxHp;
                enemyCrewProfilePanel.atkText.text = LocalizationManager.Instance.GetLocalizedText("ATK") + ": " + characterEntity.Character.currentStats.ATK;
                enemyCrewProfilePanel.rprText.text = LocalizationManager.Instance.GetLocalizedText("RPR") + ": " + characterEntity.Character.currentStats.RPR;
                enemyCrewProfilePanel.ablText.text = LocalizationManager.Instance.GetLocalizedText("ABL") + ": " + characterEntity.Character.currentStats.ABL;
                enemyCrewProfilePanel.staText.text = LocalizationManager.Instance.GetLocalizedText("STA") + ": " + characterEntity.Character.currentStats.STA;
                enemyCrewProfilePanel.pltText.text = LocalizationManager.Instance.GetLocalizedText("PLT") + ": " + characterEntity.Character.currentStats.PLT;
                enemyCrewProfilePanel.shlText.text = LocalizationManager.Instance.GetLocalizedText("SHL") + ": " + characterEntity.Character.currentStats.SHL;
                enemyCrewProfilePanel.engText.text = LocalizationManager.Instance.GetLocalizedText("ENG") + ": " + characterEntity.Character.currentStats.ENG;
                enemyCrewProfilePanel.wpnText.text = LocalizationManager.Instance.GetLocalizedText("WPN") + ": " + characterEntity.Character.currentStats.WPN;
            }
            else
            {
                sharedManager.SetImageWithUnitySprite(enemyCrewProfilePanel.portrait.GetComponent<Image>(), defaultProfileSprite, true);
                enemyCrewProfilePanel.nameText.text = "???";
                enemyCrewProfilePanel.levelText.text = "??";
                enemyCrewProfilePanel.hpText.text = LocalizationManager.Instance.GetLocalizedText("HP") + ": ???";
                enemyCrewProfilePanel.atkText.text = LocalizationManager.Instance.GetLocalizedText("ATK") + ": ???";
                enemyCrewProfilePanel.rprText.text = LocalizationManager.Instance.GetLocalizedText("RPR") + ": ???";
                enemyCrewProfilePanel.ablText.text = LocalizationManager.Instance.GetLocalizedText("ABL") + ": ???";
                enemyCrewProfilePanel.staText.text = LocalizationManager.Instance.GetLocalizedText("STA") + ": ???";
                enemyCrewProfilePanel.pltText.text = LocalizationManager.Instance.GetLocalizedText("PLT") + ": ???";
                enemyCrewProfilePanel.shlText.text = LocalizationManager.Instance.GetLocalizedText("SHL") + ": ???";
                enemyCrewProfilePanel.engText.text = LocalizationManager.Instance.GetLocalizedText("ENG") + ": ???";
                enemyCrewProfilePanel.wpnText.text = LocalizationManager.Instance.GetLocalizedText("WPN") + ": ???";
            }
            enemyCrewProfilePanel.gameObject.SetActive(true);
        }

        public void HideEnemyCrewInfo()
        {
            enemyCrewProfilePanel.character = null;
            enemyCrewProfilePanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Counts only player crew (ship set) in the battle list. With none, the start button is
        /// disabled and asks for a selection; with some, it shows the count in the localized "START
        /// ({0}/3) CREW)" format, for example "START (2/3) CREW)".
        /// </summary>
        public void UpdateAdventureStartPanel()
        {
            int characterSelectedCount = 0;
            // ToArray takes a copy of the list, so the loop reads a fixed list even if the
            // controller changes the original.
            foreach (CharacterEntity characterEntity in gameManager.battleCharacterEntities.ToArray())
            {
                if (characterEntity.Character.ship != null)
                {
                    characterSelectedCount++;
                }
            }
            if (characterSelectedCount == 0)
            {
                startAdventureButton.GetComponent<Button>().interactable = false;
                startAdventureButtonText.text = LocalizationManager.Instance.GetLocalizedText("SELECT CREW TO START");
            }
            else
            {
                startAdventureButton.GetComponent<Button>().interactable = true;
                startAdventureButtonText.text = string.Format(
                    LocalizationManager.Instance.GetLocalizedText("START ({0}/3) CREW)"), characterSelectedCount);
            }
        }

        /// <summary>
        /// Slides the inventory frame up by its own height in local space over 0.5 s; HideInventory
        /// moves it back to y = 0. A frame 200 units tall ends at local y 200.
        /// </summary>
        public void ShowInventory()
        {
            characterSortButton.SetActive(true);
            iTween.MoveTo(inventoryFrame,
                iTween.Hash("y", inventoryFrame.GetComponent<RectTransform>().rect.height, "time", 0.5f, "islocal", true));
        }

        public void HideInventory()
        {
            iTween.MoveTo(inventoryFrame,
                iTween.Hash("y", 0.0f, "time", 0.5f, "islocal", true));
        }

        /// <summary>
        /// Moves to the next sort key; the CurrentSort setter wraps past WPN back to value 0, and
        /// the list is re-sorted at once.
        /// </summary>
        public void NextSortCrew()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            CurrentSort = CurrentSort + 1;

            characterSortText.text = LocalizationManager.Instance.GetLocalizedText(CurrentSort.ToString());
            SortCrewList();
        }

        /// <summary>
        /// Rebuilds the inventory list from player crew who are not in the battle. Each is first
        /// detached under the CharacterManager object, then sorted ascending by the chosen stat and
        /// reattached in that order.
        /// </summary>
        public void SortCrewList()
        {
            List<CharacterEntity> characterEntities = new List<CharacterEntity>();
            foreach (CharacterEntity characterEntity in gameManager.playerCharacterEntities.ToArray())
            {
                if (!gameManager.battleCharacterEntities.Contains(characterEntity))
                {
                    characterEntities.Add(characterEntity);
                    // Detaching everyone first means the reattach loop appends each entity as the
                    // last child in sorted order. SetParent with false keeps local, not world,
                    // coordinates for the layout.
                    characterEntity.transform.SetParent(SingletonManager<CharacterManager>.Instance.transform, false);
                }
            }
            // Sorting is skipped for zero or one entity, since the order cannot change; the
            // reattach loop still runs so a single entity returns to the list.
            if (characterEntities.Count > 1)
            {
                switch (CurrentSort)
                {
                    case SortType.LVL:
                        characterEntities.Sort((x, y) => x.Character.Level.CompareTo(y.Character.Level));
                        Debug.LogWarning("Sorting by LVL");
                        break;
                    case SortType.HP:
                        characterEntities.Sort((x, y) => x.Character.currentStats.HP.CompareTo(y.Character.currentStats.HP));
                        break;
                    case SortType.ATK:
                        characterEntities.Sort((x, y) => x.Character.currentStats.ATK.CompareTo(y.Character.currentStats.ATK));
                        break;
                    case SortType.RPR:
                        characterEntities.Sort((x, y) => x.Character.currentStats.RPR.CompareTo(y.Character.currentStats.RPR));
                        break;
                    case SortType.ABL:
                        characterEntities.Sort((x, y) => x.Character.currentStats.ABL.CompareTo(y.Character.currentStats.ABL));
                        break;
                    case SortType.STA:
                        characterEntities.Sort((x, y) => x.Character.currentStats.STA.CompareTo(y.Character.currentStats.STA));
                        break;
                    case SortType.PLT:
                        characterEntities.Sort((x, y) => x.Character.currentStats.PLT.CompareTo(y.Character.currentStats.PLT));
                        break;
                    case SortType.SHL:
                        characterEntities.Sort((x, y) => x.Character.currentStats.SHL.CompareTo(y.Character.currentStats.SHL));
                        break;
                    case SortType.ENG:
                        characterEntities.Sort((x, y) => x.Character.currentStats.ENG.CompareTo(y.Character.currentStats.ENG));
                        break;
                    case SortType.WPN:
                        characterEntities.Sort((x, y) => x.Character.currentStats.WPN.CompareTo(y.Character.currentStats.WPN));
                        break;
                }
            }

            // Each entity also gets the active sort type before UpdateUI, so its own display can
            // follow the current key.
            foreach (CharacterEntity characterEntity in characterEntities)
            {
                GameObject characterObject = characterEntity.gameObject;
                characterObject.transform.SetParent(inventoryCharacterList.transform, false);
                characterEntity.sortType = CurrentSort;
                characterEntity.UpdateUI();
            }
        }

        /// <summary>
        /// Surrendering records the battle as won by the defender and then leaves the scene;
        /// FinalizeBattle is called before ReturnToMainScene.
        /// </summary>
        public void Surrender()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            gameManager.FinalizeBattle(OutcomeType.DefenderWon);
            gameManager.ReturnToMainScene();
        }

        /// <summary>
        /// Resets the progress state for a new batch. With no files, finishDel runs at once and the
        /// loading panel is never shown. This also keeps AnimateLoadingText from dividing by a zero
        /// file count.
        /// </summary>
        public void DownloadAssetFiles(Stack requiredStack, SimpleManager.GenericDelegate finishDel)
        {
            fileProgressDictionary = new Dictionary<string, int>();
            loadingText.text = "0%";

            requiredDownload = requiredStack.Count;
            if (requiredDownload > 0)
            {
                loadingPanel.SetActive(true);
                // The progress coroutine starts before the download begins; until the first
                // callback arrives the dictionary is empty and the text reads 0%.
                StartCoroutine(AnimateLoadingText(finishDel));

                SingletonManager<AssetFileManager>.Instance.downloadAssets(requiredStack, AssetFilesDownloaded);
            }
            else
            {
                finishDel();
            }
        }

        /// <summary>
        /// Download callback from AssetFileManager, raised per file with its percent; it stores the
        /// latest value under the file's name and AnimateLoadingText reads it.
        /// </summary>
        public void AssetFilesDownloaded(string filename, int fileProgress, string message, bool success, Action failAction = null)
        {
            if (!success)
            {
                // a failed file is not retried: count it as done so the loading ends
                fileProgress = 100;
            }
            // A repeat report for the same file overwrites its entry, so a file counts at most 100
            // toward the total.
            if (fileProgressDictionary.ContainsKey(filename))
            {
                fileProgressDictionary[filename] = fileProgress;
            }
            else
            {
                fileProgressDictionary.Add(filename, fileProgress);
            }
        }

        /// <summary>
        /// Sums every file's percent and shows the mean. With 3 files at 100, 100 and 50 the sum is
        /// 250, 250/100 = 2 is below 3 so the loop goes on, and the text shows 250/3 = 83%. The
        /// loop ends only when the sum reaches 300; then the panel is hidden and del runs.
        /// </summary>
        public IEnumerator AnimateLoadingText(SimpleManager.GenericDelegate del)
        {
            loadingPanel.SetActive(true);
            var progress = 0;
            // Integer division means the check passes only once the sum reaches a full 100 ×
            // requiredDownload, not just past the last full hundred.
            while (progress / 100 < requiredDownload)
            {
                progress = 0;
                foreach (var file in fileProgressDictionary)
                {
                    progress += file.Value;
                }
                loadingText.text = (progress / requiredDownload) + "%";
                // Waiting for the physics step spaces the checks at the fixed timestep instead of
                // each rendered frame.
                yield return new WaitForFixedUpdate();
            }
            loadingText.text = "100%";
            yield return null;
            loadingPanel.SetActive(false);
            if (del != null) del();
        }

        /// <summary>
        /// Requests a scan of the mission battle when one exists, charges 2 credits locally and
        /// disables the button, so only one scan is possible per scene. The price color is then
        /// updated for the new balance, and the reveal effect plays.
        /// </summary>
        public void ScanEnemies()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");

            Battle defendFleetBattle = AdventureSceneController.missionBattle;
            if(defendFleetBattle != null)
                SingletonManager<BattleManager>.Instance.ScanBattle(defendFleetBattle.BattleId);
            
            // The deduction happens here whether or not a mission battle exists.
            SingletonManager<UserManager>.Instance.user.Credits -= 2;
            scanButton.GetComponent<Button>().interactable = false;

            if (SingletonManager<UserManager>.Instance.user.Credits >= 2)
            {
                scanCostText.color = Color.white;
            }
            else
            {
                scanCostText.color = Color.red;
            }
            ScanAnimation();
        }

        /// <summary>
        /// Resets the effect to full size and shrinks it horizontally to 1% over 0.5 s. It is
        /// turned off at 0.6 s, just after the shrink ends. The reveal is called right away, not
        /// after the animation.
        /// </summary>
        public void ScanAnimation()
        {
            scanEffect.transform.localScale = Vector3.one;
            scanEffect.SetActive(true);
            sharedManager.ScaleToAction(null, scanEffect, new Vector3(0.01f, 1f, 1f), 0.5f, "linear");
            sharedManager.DelayDeactivate(scanEffect, 0.6f);
            RevealEnemies();
        }

        public void RevealEnemies()
        {
            gameManager.RevealEnemies();
        }

        /// <summary>
        /// Switches a CanvasGroup fully on or fully off. Alpha, raycast blocking and interactivity
        /// always change together, so a hidden group also stops taking input.
        /// </summary>
        public void SetCanvasGroupState(GameObject canvasObject, bool state)
        {
            if (state == true)
            {
                canvasObject.GetComponent<CanvasGroup>().alpha = 1f;
                canvasObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
                canvasObject.GetComponent<CanvasGroup>().interactable = true;
            }
            else
            {
                canvasObject.GetComponent<CanvasGroup>().alpha = 0f;
                canvasObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
                canvasObject.GetComponent<CanvasGroup>().interactable = false;
            }
        }

        /// <summary>
        /// Fades only layers that are currently active to transparent; inactive layers are left
        /// untouched.
        /// </summary>
        public void FadeUILayers(float time)
        {
            if (uiLayer.activeInHierarchy)
            {
                sharedManager.FadePanel(uiLayer, 0f, time, false, 0f, true);
            }

            if (selectionLayer.activeInHierarchy)
            {
                sharedManager.FadePanel(selectionLayer, 0f, time, false, 0f, true);
            }
        }

        /// <summary>
        /// Opens the error dialog and keeps endAction so it runs when the player closes the dialog.
        /// </summary>
        public void ShowErrorPanel(string title, string message, Action endAction = null)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
            errorPanelCloseAction = endAction;
            errorPanel.SetActive(true);
            errorTitleText.text = title;
            errorMessageText.text = message;
        }

        public void HideErrorPanel()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            // The confirm button is switched back on every time the dialog closes, so the next
            // dialog opens with it visible.
            errorPanelConfirmButton.SetActive(true);
            errorPanel.SetActive(false);
            if (errorPanelCloseAction != null)
                errorPanelCloseAction();
        }

        /// <summary>
        /// Puts the blocker over the notifications and passes the texts, optional sprite key,
        /// countdown and yes callback to the panel's controller, which shows the message.
        /// </summary>
        public void ShowOptionsPanel(string title, string message, Action<bool> yesAction = null, string yesString = null, string noString = null, string spriteKey = null, float countdownTime = 0f)
        {
            notificationsBlocker.SetActive(true);
            optionsPanel.GetComponent<OptionPanelControoler>().UpdateMessage(title, message, yesString, noString, spriteKey, countdownTime, yesAction);
        }

        /// <summary>
        /// Button handler for the options dialog; it plays the click sound and lifts the blocker
        /// that ShowOptionsPanel raised.
        /// </summary>
        public void OptionsDialogButtonClicked(bool yes)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            notificationsBlocker.SetActive(false);
        }

        /// <summary>
        /// Leaves crew selection: the inventory slides away, the start panel fades out over 1 s,
        /// the battle music starts and the controller begins the run.
        /// </summary>
        public void StartAdventure()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");

            HideInventory();
            Singleton<SharedManager>.Instance.FadePanel(adventureStartPanel, 0f, 1f, false, 0f, true);

            SingletonManager<SoundManager>.Instance.PlayMusic("Battle");
            gameManager.StartAdventure();
        }

        /// <summary>
        /// Marks the given character as on turn. A repeat call for the same character does nothing,
        /// so the highlight and the command prompt are not applied twice.
        /// </summary>
        public void RunAdventureTurn(CharacterEntity characterEntity)
        {
            if (currentTurnCharacter != characterEntity)
            {
                // The previous turn character loses its yellow marking and returns to green for
                // the player side (ShipId not 0) or red for the other side, and its ground circle
                // parts are hidden.
                if (currentTurnCharacter != null)
                {
                    currentTurnCharacter.SetCharacterPartBorderColor(currentTurnCharacter.Character.ShipId != 0 ? CharacterPartBorderColor.Green : CharacterPartBorderColor.Red);
                    currentTurnCharacter.SetGroundCircleColor(currentTurnCharacter.Character.ShipId != 0 ? Color.green : Color.red);
                    currentTurnCharacter.ApplyGroupColor();

                    foreach (Transform circlePart in currentTurnCharacter.groundCircle.transform)
                    {
                        circlePart.gameObject.SetActive(false);
                    }
                }

                currentTurnCharacter = characterEntity;
                currentTurnCharacter.SetCharacterPartBorderColor(CharacterPartBorderColor.Yellow);
                currentTurnCharacter.SetGroundCircleColor(Color.yellow);
                currentTurnCharacter.ApplyGroupColor();

                foreach (Transform circlePart in currentTurnCharacter.groundCircle.transform)
                {
                    circlePart.gameObject.SetActive(true);
                }

                // Characters without manual targeting act at once through a random command. An
                // enemy's panel is shown unless the player is holding a press on a different
                // enemy.
                if (characterEntity.manualTargeting == false)
                {
                    if (characterEntity.Character.ship == null)
                    {
                        // Shows the enemy's info when nothing is held, when the held character is
                        // this one, or when the held character is player crew whose panel sits on
                        // the other side.
                        if (selectedCharacter == null || selectedCharacter == characterEntity || selectedCharacter.Character.ship != null)
                        {
                            ShowEnemyCrewInfo(characterEntity);
                        }
                    }
                    gameManager.GiveCharacterRandomCommand(characterEntity);
                }
                else
                {
                    // Manual turn: the enemy panel is closed unless the held character is the
                    // enemy currently shown there, so a held peek is not cut short.
                    if (selectedCharacter == null || selectedCharacter.Character != enemyCrewProfilePanel.character)
                    {
                        HideEnemyCrewInfo();
                    }
                    // The acting crew member's panel replaces the player panel unless the player
                    // is holding a press on another player crew member.
                    if (selectedCharacter == null || selectedCharacter.Character.ship == null)
                    {
                        ShowPlayerCrewInfo(characterEntity);
                    }
                    ShowCommandsPanel();

                    // All other player crew are dimmed to half alpha so the one taking input
                    // stands out; CharacterActionDone sets alpha back to 1.
                    foreach (CharacterEntity otherCharacterEntity in gameManager.playerCharacterEntities.ToArray())
                    {
                        if (otherCharacterEntity != currentTurnCharacter)
                        {
                            otherCharacterEntity.GetComponent<CanvasGroup>().alpha = 0.5f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a turn: restarts the character's action timer, returns its colors to green or red,
        /// hides its ground circle and sets battle characters back to full alpha.
        /// currentTurnCharacter is cleared even when null is passed, so the next RunAdventureTurn
        /// always counts as a new character.
        /// </summary>
        public void CharacterActionDone(CharacterEntity characterEntity)
        {
            if (characterEntity != null)
            {
                characterEntity.AdventureRestartActionTimer();
                characterEntity.SetCharacterPartBorderColor(characterEntity.Character.ShipId != 0 ? CharacterPartBorderColor.Green : CharacterPartBorderColor.Red);
                characterEntity.SetGroundCircleColor(characterEntity.Character.ShipId != 0 ? Color.green : Color.red);
                characterEntity.ApplyGroupColor();

                foreach (Transform circlePart in characterEntity.groundCircle.transform)
                {
                    circlePart.gameObject.SetActive(false);
                }
                // The alpha is reset over the battle list, while RunAdventureTurn dims entries of
                // the player list.
                foreach (CharacterEntity otherCharacterEntity in gameManager.battleCharacterEntities.ToArray())
                {
                    otherCharacterEntity.GetComponent<CanvasGroup>().alpha = 1f;
                }
            }
            currentTurnCharacter = null;
        }

        /// <summary>
        /// Opens the command menu for currentTurnCharacter. Defend can be picked when no one is
        /// defending or when this character is the defender. In that second case the label reads
        /// "Return", so the same button ends the defense.
        /// </summary>
        public void ShowCommandsPanel()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
            commandsPanel.SetActive(true);

            defendCommandButton.GetComponent<Button>().interactable = gameManager.playerDefender == null || gameManager.playerDefender == currentTurnCharacter;
            defendCommandText.text = LocalizationManager.Instance.GetLocalizedText(gameManager.playerDefender != currentTurnCharacter ? "Defend" : "Return");
        }

        public void HideCommandsPanel()
        {
            commandsPanel.SetActive(false);
        }

        public void AttemptEscape()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            gameManager.AttemptEscape();
        }

        /// <summary>
        /// Maps the button index onto AdventureCommandTypes. Attack only opens target selection,
        /// and a later enemy click in CrewMouseEvent finishes it. Wait and Defend close the panels
        /// and act at once. Other values are only stored in lastCommand.
        /// </summary>
        public void CommandClicked(int index)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            lastCommand = (AdventureCommandTypes)index;
            switch (lastCommand)
            {
                case AdventureCommandTypes.Attack:
                    ShowSelectTargetPanel(LocalizationManager.Instance.GetLocalizedText("Select Attack Target"));
                    break;
                case AdventureCommandTypes.Wait:
                    HidePlayerCrewInfo();
                    HideCommandsPanel();
                    currentTurnCharacter.AdventureWaitAction();
                    break;
                case AdventureCommandTypes.Defend:
                    HidePlayerCrewInfo();
                    HideCommandsPanel();
                    gameManager.SetCharacterToDefend(currentTurnCharacter);
                    break;
            }

        }

        /// <summary>
        /// Swaps the command menu for the target prompt. It raises the background blocker and
        /// lights every enemy's ground circle to mark them as targets; HideSelectTargetPanel
        /// reverses all of this.
        /// </summary>
        public void ShowSelectTargetPanel(string instructionText = "Select Target")
        {
            selectTargetInstructionText.text = LocalizationManager.Instance.GetLocalizedText(instructionText);
            commandsPanel.SetActive(false);
            backgroundBlocker.SetActive(true);
            selectTargetPanel.SetActive(true);
            foreach (CharacterEntity characterEntity in gameManager.enemyCharacterEntities.ToArray())
            {
                foreach (Transform circlePart in characterEntity.groundCircle.transform)
                {
                    circlePart.gameObject.SetActive(true);
                }
            }
        }

        public void HideSelectTargetPanel()
        {
            backgroundBlocker.SetActive(false);
            selectTargetPanel.SetActive(false);
            foreach (CharacterEntity characterEntity in gameManager.enemyCharacterEntities.ToArray())
            {
                foreach (Transform circlePart in characterEntity.groundCircle.transform)
                {
                    circlePart.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Ends the battle with a win: it closes the info and command panels and removes the escape
        /// option. The victory image is tinted red over 0.5 s and tinted back to white after a 2.5
        /// s delay, while it slides to local y 0 over 1 s.
        /// </summary>
        public void ShowVictory()
        {
            SingletonManager<SoundManager>.Instance.PlayMusic("Win");

            escapeButton.SetActive(false);
            HidePlayerCrewInfo();
            HideEnemyCrewInfo();
            HideCommandsPanel();

            endPanel.SetActive(true);
            victoryPanel.SetActive(true);
            victoryImage.GetComponent<Image>().color = Color.white;
            iTween.ColorTo(victoryImage, Color.red, 0.5f);
            iTween.ColorTo(victoryImage, iTween.Hash("color", Color.white, "time", 0.5f, "delay", 2.5f));
            iTween.MoveTo(victoryImage, iTween.Hash("y", 0f, "time", 1f, "islocal", true));
            // Invoke looks the method up by name, so renaming EnableGameOverButton would silently
            // stop the button from appearing.
            Invoke("EnableGameOverButton", 1f);
        }

        /// <summary>
        /// Runs the reward count-up as a coroutine; the bonus amounts are shown after the base
        /// rewards finish counting.
        /// </summary>
        public void AnimateVictoryRewards(int mineralBonus, int gasBonus)
        {
            StartCoroutine(AnimateVictoryRewardsCoroutine(mineralBonus, gasBonus));
        }

        /// <summary>
        /// Counts each reward up from 0 over 100 steps of 0.025 s, about 2.5 s in all, spawning
        /// drifting icon copies on every step. The mission battle supplies minerals, gas and
        /// trophies. A mission event replaces the first two with item rewards and hides the trophy
        /// row, and starbux come only from the event.
        /// </summary>
        public IEnumerator AnimateVictoryRewardsCoroutine(int mineralBonus, int gasBonus)
        {
            Battle currentBattle = AdventureSceneController.missionBattle;
            yield return new WaitForSeconds(0.5f);

            victoryRewardsStarbuxText.text = "0";
            victoryRewardsStarbuxBonusText.text = "0";
            victoryRewardsMineralText.text = "0";
            victoryRewardsMineralBonusText.text = "0";
            victoryRewardsGasText.text = "0";
            victoryRewardsGasBonusText.text = "0";
            victoryRewardsTrophyText.text = "0";

            // Read after the 0.5 s wait, so the battle result has that long to be filled in before
            // it is shown.
            int mineral = currentBattle.WinMineralsResult;
            int gas = currentBattle.WinGasResult;
            int trophy = currentBattle.WinTrophyResult;

            MissionEvent missionEvent = gameManager.Event;
            if (missionEvent != null)
            {
                ItemDesign itemDesign1 = SingletonManager<ItemManager>.Instance.GetItemDesignByID(missionEvent.RewardItemDesignId1);
                ItemDesign itemDesign2 = SingletonManager<ItemManager>.Instance.GetItemDesignByID(missionEvent.RewardItemDesignId2);

                // The event reuses the mineral slot for the first reward item: its icon becomes
                // the item's sprite and its count becomes the item quantity.
                victoryRewardsMineralIcon.GetComponent<Image>().sprite = itemDesign1.ImageSprite == null ? null : itemDesign1.ImageSprite.unitySprite;
                mineral = missionEvent.RewardItemQuantity1;

                // With no second reward item the gas row is hidden, and gas keeps the battle's gas
                // value.
                if(itemDesign2 != null)
                {
                    victoryRewardsGasIcon.GetComponent<Image>().sprite = itemDesign2.ImageSprite == null ? null : itemDesign2.ImageSprite.unitySprite;
                    gas = missionEvent.RewardItemQuantity2;
                }
                else
                {
                    victoryRewardsGasPanel.SetActive(false);
                    victoryRewardsGasText.gameObject.SetActive(false);
                }

                victoryRewardsTrophyPanel.SetActive(false);
                victoryRewardsTrophyText.gameObject.SetActive(false);
            }

            int maxMineral = mineral;
            // Each step adds one hundredth of the total. For 250 minerals the step is 2.5: step 1
            // shows 2, step 3 shows (int)7.5 = 7 and step 100 shows 250.
            double mineralPerTick = maxMineral * 1.0 / 100;
            int maxGas = gas;
            double gasPerTick = maxGas * 1.0 / 100;
            int maxStarbux = missionEvent == null ? 0 : missionEvent.StarbuxReward;   
            double starbuxPerTick = maxStarbux * 1.0 / 100;
            int maxTrophy = trophy;
            double trophyPerTick = maxTrophy * 1.0 / 100;

            // A reward with a total of 0 has its row hidden, so only rows with something to count
            // remain visible.
            if (maxMineral == 0)
            {
                victoryRewardsMineralPanel.SetActive(false);
                victoryRewardsMineralText.gameObject.SetActive(false);
            }
            if (maxGas == 0)
            {
                victoryRewardsGasPanel.SetActive(false);
                victoryRewardsGasText.gameObject.SetActive(false);
            }
            if (maxTrophy == 0)
            {
                victoryRewardsTrophyPanel.SetActive(false);
                victoryRewardsTrophyText.gameObject.SetActive(false);
            }
            if (maxStarbux == 0)
            {
                victoryRewardsStarbuxPanel.SetActive(false);
                victoryRewardsStarbuxText.gameObject.SetActive(false);
            }

            for (int i = 1; i <= 100; i++)
            {
                victoryRewardsMineralText.text = (int)(i * mineralPerTick) + "";
                // Each step copies the icon into its panel at the icon's position; the copy fades
                // over 0.6 s while drifting up to a third of its width sideways and up to half its
                // height upward.
                GameObject mineralIconClone = Instantiate(victoryRewardsMineralIcon, victoryRewardsMineralPanel.transform);
                mineralIconClone.transform.localScale = Vector3.one;
                mineralIconClone.transform.localPosition = victoryRewardsMineralIcon.transform.localPosition;
                // Moving the original icon to the first child keeps it drawn beneath the copies
                // stacked after it.
                victoryRewardsMineralIcon.transform.SetAsFirstSibling();

                float width = mineralIconClone.GetComponent<RectTransform>().rect.width / 3;
                float height = mineralIconClone.GetComponent<RectTransform>().rect.height / 2;

                sharedManager.FadeImage(mineralIconClone, 0, 0.6f);
                // When the 0.5 s move ends, iTween calls DestroyClone by name on this object with
                // the copy, so the copies do not pile up.
                iTween.MoveBy(mineralIconClone,
                    iTween.Hash("amount", new Vector3(UnityEngine.Random.Range(-width, width), UnityEngine.Random.Range(0f, height), 0f), "time", 0.5f,
                        "oncomplete", "DestroyClone", "oncompleteparams", mineralIconClone, "oncompletetarget",
                        gameObject));

                victoryRewardsGasText.text = (int)(i * gasPerTick) + "";
                GameObject gasIconClone = Instantiate(victoryRewardsGasIcon, victoryRewardsGasPanel.transform);
                gasIconClone.transform.localScale = Vector3.one;
                gasIconClone.transform.localPosition = victoryRewardsGasIcon.transform.localPosition;
                victoryRewardsGasIcon.transform.SetAsFirstSibling();

                width = gasIconClone.GetComponent<RectTransform>().rect.width / 3;
                height = gasIconClone.GetComponent<RectTransform>().rect.height / 2;

                sharedManager.FadeImage(gasIconClone, 0, 0.6f);
                iTween.MoveBy(gasIconClone,
                    iTween.Hash("amount", new Vector3(UnityEngine.Random.Range(-width, width), UnityEngine.Random.Range(0f, height), 0f), "time", 0.5f,
                        "oncomplete", "DestroyClone", "oncompleteparams", gasIconClone, "oncompletetarget",
                        gameObject));

                victoryRewardsTrophyText.text = (int)(i * trophyPerTick) + "";
                GameObject trophyIconClone = Instantiate(victoryRewardsTrophyIcon, victoryRewardsTrophyPanel.transform);
                trophyIconClone.transform.localScale = Vector3.one;
                trophyIconClone.transform.localPosition = victoryRewardsTrophyIcon.transform.localPosition;
                victoryRewardsTrophyIcon.transform.SetAsFirstSibling();

                width = trophyIconClone.GetComponent<RectTransform>().rect.width / 3;
                height = trophyIconClone.GetComponent<RectTransform>().rect.height / 2;

                sharedManager.FadeImage(trophyIconClone, 0, 0.6f);
                iTween.MoveBy(trophyIconClone,
                    iTween.Hash("amount", new Vector3(UnityEngine.Random.Range(-width, width), UnityEngine.Random.Range(0f, height), 0f), "time", 0.5f,
                        "oncomplete", "DestroyClone", "oncompleteparams", trophyIconClone, "oncompletetarget",
                        gameObject));

                victoryRewardsStarbuxText.text = (int)(i * starbuxPerTick) + "";
                GameObject starbuxIconClone = Instantiate(victoryRewardsStarbuxIcon, victoryRewardsStarbuxPanel.transform);
                starbuxIconClone.transform.localScale = Vector3.one;
                starbuxIconClone.transform.localPosition = victoryRewardsStarbuxIcon.transform.localPosition;
                victoryRewardsStarbuxIcon.transform.SetAsFirstSibling();

                width = starbuxIconClone.GetComponent<RectTransform>().rect.width / 3;
                height = starbuxIconClone.GetComponent<RectTransform>().rect.height / 2;

                sharedManager.FadeImage(starbuxIconClone, 0, 0.6f);
                iTween.MoveBy(starbuxIconClone,
                    iTween.Hash("amount", new Vector3(UnityEngine.Random.Range(-width, width), UnityEngine.Random.Range(0f, height), 0f), "time", 0.5f,
                        "oncomplete", "DestroyClone", "oncompleteparams", starbuxIconClone, "oncompletetarget",
                        gameObject));
                yield return new WaitForSeconds(0.025f);
            }
            // The exact totals are written after the loop, since the per-step values are cut down
            // to whole numbers while counting.
            victoryRewardsMineralText.text = maxMineral + "";
            victoryRewardsGasText.text = maxGas + "";
            victoryRewardsStarbuxText.text = maxStarbux + "";
            victoryRewardsTrophyText.text = maxTrophy + "";

            // The bonus panel appears only when at least one bonus is positive, and each bonus
            // line is shown only for its own positive amount.
            if (mineralBonus > 0 || gasBonus > 0)
            {
                victoryRewardsBonusPanel.SetActive(true);
                if (mineralBonus > 0)
                {
                    victoryRewardsMineralBonusText.gameObject.SetActive(true);
                    victoryRewardsMineralBonusText.text = "+" + sharedManager.ConvertNumToString(mineralBonus);
                }
                if (gasBonus > 0)
                {
                    victoryRewardsGasBonusText.gameObject.SetActive(true);
                    victoryRewardsGasBonusText.text = "+" + sharedManager.ConvertNumToString(gasBonus);
                }
            }
        }

        /// <summary>
        /// Ends the battle with a loss: the same panels close as on victory, the localized defeat
        /// message is set, the defeat image slides to local y 0, and the game-over button appears
        /// after 1 s.
        /// </summary>
        public void ShowDefeat()
        {
            SingletonManager<SoundManager>.Instance.PlayMusic("Loose");

            escapeButton.SetActive(false);
            HidePlayerCrewInfo();
            HideEnemyCrewInfo();
            HideCommandsPanel();

            endPanel.SetActive(true);
            defeatPanel.SetActive(true);
            defeatText.GetComponent<Text>().text = LocalizationManager.Instance.GetLocalizedText("ALL CREW ARE KIA, LETS REGROUP AND TRY AGAIN!");
            iTween.MoveTo(defeatImage, iTween.Hash("y", 0f, "time", 1f, "islocal", true));
            Invoke("EnableGameOverButton", 1f);
        }

        public void EnableGameOverButton()
        {
            gameOverButton.SetActive(true);
        }

        /// <summary>
        /// Backs out of target selection to the command menu: the commands panel is shown again,
        /// and the target prompt, blocker and enemy circles are cleared. lastCommand keeps its
        /// value until the next command is picked.
        /// </summary>
        public void CancelTargeting()
        {
            commandsPanel.SetActive(true);
            HideSelectTargetPanel();
        }

        /// <summary>
        /// Completion callback named in the iTween moves of AnimateVictoryRewardsCoroutine; it
        /// destroys each drifting reward icon copy once its move is over.
        /// </summary>
        public void DestroyClone(GameObject clone)
        {
            Destroy(clone);
        }
    }
}
