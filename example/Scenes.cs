// The host's part: builds each scene and prefab as its Unity scene or prefab file would, and registers them.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using PixelStarships;

namespace Example
{
    public static class Scenes
    {
        /// <summary>
        /// Child adds all eight of these to every object it makes. That lets Click and On always
        /// find a Button or EventTrigger, and lets Part usually find a requested UI component among
        /// them instead of adding one.
        /// </summary>
        static readonly Type[] standardComponents = { typeof(CanvasGroup), typeof(Image), typeof(Button), typeof(Text), typeof(InputField), typeof(ScrollRect), typeof(Slider), typeof(EventTrigger) };

        /// <summary>
        /// Scene names map to builder methods. Menu panels are registered as resources under
        /// MenuPrefabs/ paths, the same paths Opener loads with Resources.Load, so a menu's
        /// resource name and its HUD button name must agree.
        /// </summary>
        public static void Register()
        {
            StandIn.RegisterScene("LoadingScene", LoadingScene);
            StandIn.RegisterScene("MainScene", MainScene);
            StandIn.RegisterScene("InspectScene", InspectScene);
            StandIn.RegisterScene("AdventureScene", AdventureScene);
            StandIn.RegisterScene("LotteryScene", LotteryScene);
            // These scenes can be loaded but build no objects.
            foreach (string name in new[] { "IntroScene", "CrewDisplayScene", "RewardCollectionScene" })
            {
                StandIn.RegisterScene(name, () => { });
            }
            StandIn.RegisterScene("BattleScene", () =>
            {
                // The cell prefab is assigned in links, so Build's later fill sees the field
                // already set and does not put a plain child object there.
                BattleChatPanel panel = Build<BattleChatPanel>("BattleChatPanel", null, p => p.chatCellPrefab = Prefab<BattleChatCell>("BattleChatCell"));
                Click(panel.chatSendButtonPrefab, panel.SendChatMessage);
            });
            // The object that RegisterPrefab returns for each builder is what gets registered
            // under the resource path.
            StandIn.RegisterResource("MenuPrefabs/ChatMenuPanel", StandIn.RegisterPrefab(ChatMenuPanel));
            // Menus whose only action is closing use Prefab, whose wiring step attaches the
            // background click to CloseMenu.
            StandIn.RegisterResource("MenuPrefabs/CharacterMenuPanel", Prefab<CharacterMenuPanel>("CharacterMenuPanel", p => Click(p.mainBackground, p.CloseMenu)));
            StandIn.RegisterResource("MenuPrefabs/GymMenuPanel", Prefab<GymMenuPanel>("GymMenuPanel", p => Click(p.mainBackground, p.CloseMenu)));
            StandIn.RegisterResource("MenuPrefabs/RoomMenuPanel", Prefab<RoomMenuPanel>("RoomMenuPanel", p => Click(p.mainBackground, p.CloseMenu)));
            StandIn.RegisterResource("MenuPrefabs/CrewPurchasePanel", Prefab<CrewPurchasePanel>("CrewPurchasePanel", p => Click(p.mainBackground, p.CloseMenu)));
            StandIn.RegisterResource("MenuPrefabs/TrainingResultsMenuPanel", Prefab<TrainingResultsMenuPanel>("TrainingResultsMenuPanel", p => Click(p.mainBackground, p.CloseMenu)));
            StandIn.RegisterResource("MenuPrefabs/OptionsMenuPanel", StandIn.RegisterPrefab(OptionsMenuPanel));
            StandIn.RegisterResource("MenuPrefabs/AmmoCraftingMenuPanel", StandIn.RegisterPrefab(AmmoCraftingMenuPanel));
            StandIn.RegisterResource("MenuPrefabs/AllianceMenuPanel", StandIn.RegisterPrefab(AllianceMenuPanel));
            StandIn.RegisterResource("MenuPrefabs/ChallengeMenuPanel", StandIn.RegisterPrefab(ChallengeMenuPanel));
        }

        public static void LoadingScene()
        {
            DownloadSceneController controller = Build<DownloadSceneController>("DownloadSceneController", null, c =>
            {
                // Both fields are set in links, before Build fills the remaining null Unity
                // fields, so they hold a progress bar and an OptionPanelControoler object rather
                // than whatever Build would create.
                c.loadingBar = Child(c.transform, "loadingBar").AddComponent<ProgressBar.ProgressBarBehaviour>();
                c.dialogOptionsPanel = Build<OptionPanelControoler>("dialogOptionsPanel", c.transform).gameObject;
            });
            // Clicking the notification panel hides it; Program.RunLoading relies on this button
            // to dismiss the beta notice.
            Click(controller.notificationPanel, controller.HideNotificationPanel);
            // The scene starts with every popup and debug element inactive.
            controller.notificationPanel.SetActive(false);
            controller.dialogOptionsPanel.SetActive(false);
            controller.loadingAssetPanel.SetActive(false);
            controller.loadingDebugText.gameObject.SetActive(false);
            controller.debugServerText.gameObject.SetActive(false);
        }

        public static void MainScene()
        {
            // The controller is built first so the UI manager's links can hold it.
            MainSceneController gameManager = Build<MainSceneController>("MainSceneController", null);
            MainSceneUIManager uiManager = Build<MainSceneUIManager>("MainSceneUIManager", null, ui =>
            {
                ui.gameManager = gameManager;
                ui.popupPanel = Build<PopupPanel>("popupPanel", ui.transform);
                ui.optionPanel = Build<OptionPanelControoler>("optionPanel", ui.transform);
                ui.selectionMenu = Build<SelectionMenu>("selectionMenu", ui.transform).gameObject;
                ui.inventoryPanel = Child(ui.transform, "inventoryPanel");
                // Inventory parts are nested explicitly: the character list sits inside its
                // scroller, and the scroller and the other two lists sit inside inventoryPanel.
                ui.inventoryCharacterScroller = Child(ui.inventoryPanel.transform, "inventoryCharacterScroller");
                ui.inventoryCharacterList = Child(ui.inventoryCharacterScroller.transform, "inventoryCharacterList");
                ui.inventoryEquipmentList = Child(ui.inventoryPanel.transform, "inventoryEquipmentList");
                ui.inventoryRoomList = Child(ui.inventoryPanel.transform, "inventoryRoomList");
                // mouseAttachPrefab is a parentless object handed to RegisterPrefab.
                ui.mouseAttachPrefab = StandIn.RegisterPrefab(() => Child(null, "mouseAttachPrefab"));
            });
            // Each Opener adds a button named after the menu to uiLayer. The options and challenge
            // menus open through DialogPanel.OpenMenu, and the others through ShowMenu.
            Opener(uiManager, uiManager.uiLayer, "ChatMenuPanel", menu => menu.ShowMenu());
            Opener(uiManager, uiManager.uiLayer, "AllianceMenuPanel", menu => menu.ShowMenu());
            Opener(uiManager, uiManager.uiLayer, "OptionsMenuPanel", menu => ((DialogPanel)menu).OpenMenu());
            Opener(uiManager, uiManager.uiLayer, "ChallengeMenuPanel", menu => ((DialogPanel)menu).OpenMenu());
            SelectionMenu selection = uiManager.selectionMenu.GetComponent<SelectionMenu>();
            // Build made these five buttons direct children of the selection menu. They are moved
            // under characterMenuPanel with their local placement kept, since SetParent is told
            // not to keep world position.
            foreach (GameObject button in new[] { selection.characterProfileButton, selection.characterRemoveButton, selection.characterAIButton, selection.characterTrainButton, selection.characterRushButton })
            {
                button.transform.SetParent(selection.characterMenuPanel.transform, false);
            }
            Click(selection.characterProfileButton, uiManager.OpenCharacterProfileMenu);
            Click(selection.characterTrainButton, uiManager.OpenGymMenu);
            Click(selection.characterRemoveButton, uiManager.StoreCharacterToInventory);
            // The room panel's button is a new child created here, not a field filled by Build.
            Click(Child(selection.roomMenuPanel.transform, "RoomMenuPanelButton"), uiManager.OpenRoomProfileMenu);
            Click(uiManager.characterInventoryIcon, uiManager.ShowInventory);
            Click(uiManager.characterSortText.gameObject, uiManager.NextSortCrew);
            // selectedObject is copied into the ammo menu before ShowMenu and before
            // DeselectRoom(true) is called.
            Opener(uiManager, selection.roomMenuPanel, "AmmoCraftingMenuPanel", menu =>
            {
                ((AmmoCraftingMenuPanel)menu).selectedRoom = uiManager.selectedObject;
                menu.ShowMenu();
                uiManager.DeselectRoom(true);
            });
            // Popups, the loading panel and the selection visuals start inactive.
            foreach (GameObject hidden in new[] { uiManager.popupPanel.gameObject, uiManager.optionPanel.gameObject, uiManager.selectionMenu, uiManager.loadingPanel, uiManager.selectionBlocker, uiManager.selectionHighlight })
            {
                hidden.SetActive(false);
            }
        }

        // A HUD button that opens a menu as MainSceneUIManager.OpenGymMenu opens its menu.
        static void Opener(MainSceneUIManager ui, GameObject hud, string menu, Action<MenuPanel> open)
        {
            // The HUD button is a new child named menu plus "Button" under hud. On click it flags
            // a submenu as open, instantiates the matching MenuPrefabs resource under
            // ui.menuPanel, activates the copy and passes its MenuPanel to open.
            Click(Child(hud.transform, menu + "Button"), () =>
            {
                MainSceneController.subMenuOpened = true;
                GameObject panel = UnityEngine.Object.Instantiate(Resources.Load("MenuPrefabs/" + menu), ui.menuPanel.transform) as GameObject;
                panel.SetActive(true);
                open(panel.GetComponent<MenuPanel>());
            });
        }

        public static void InspectScene()
        {
            InspectSceneController gameManager = Build<InspectSceneController>("InspectSceneController", null);
            InspectSceneUIManager uiManager = Build<InspectSceneUIManager>("InspectSceneUIManager", null, ui =>
            {
                ui.gameManager = gameManager;
                ui.optionsPanel = Build<OptionPanelControoler>("optionsPanel", ui.transform).gameObject;
            });
            Click(uiManager.backButton, uiManager.ReturnToMainScene);
            Click(uiManager.scanButton, uiManager.ScanEnemyShip);
            // The back button is wired but starts non-interactable, with its label set to Back.
            uiManager.backButton.GetComponent<Button>().interactable = false;
            uiManager.backButtonText.text = "Back";
            // Every overlay panel in the inspect scene starts hidden.
            foreach (GameObject hidden in new[] { uiManager.errorPanel, uiManager.loadingPanel, uiManager.optionsPanel, uiManager.notificationsBlocker, uiManager.scanEffect, uiManager.targetStatsPanel, uiManager.targetInfoPanel })
            {
                hidden.SetActive(false);
            }
        }

        public static void AdventureScene()
        {
            AdventureSceneController gameManager = Build<AdventureSceneController>("AdventureSceneController", null);
            AdventureSceneUIManager uiManager = Build<AdventureSceneUIManager>("AdventureSceneUIManager", null, ui =>
            {
                ui.gameManager = gameManager;
                ui.playerCrewProfilePanel = Build<CrewMiniProfilePanel>("playerCrewProfilePanel", ui.transform);
                ui.enemyCrewProfilePanel = Build<CrewMiniProfilePanel>("enemyCrewProfilePanel", ui.transform);
                ui.optionsPanel = Build<OptionPanelControoler>("optionsPanel", ui.transform).gameObject;
            });
            // The two managers point at each other. The UI manager gets the controller in links,
            // and the controller gets the UI manager only once it exists.
            gameManager.uiManager = uiManager;
            Click(uiManager.characterSortButton, uiManager.NextSortCrew);
            Click(uiManager.scanButton, uiManager.ScanEnemies);
            Click(uiManager.startAdventureButton, uiManager.StartAdventure);
            Click(uiManager.surrenderButton, uiManager.Surrender);
            Click(uiManager.escapeButton, uiManager.AttemptEscape);
            // The three command buttons share CommandClicked and differ only in the
            // AdventureCommandTypes value passed as an int.
            Click(uiManager.attackCommandButton, () => uiManager.CommandClicked((int)AdventureCommandTypes.Attack));
            Click(uiManager.defendCommandButton, () => uiManager.CommandClicked((int)AdventureCommandTypes.Defend));
            Click(uiManager.waitCommandButton, () => uiManager.CommandClicked((int)AdventureCommandTypes.Wait));
            Click(uiManager.selectTargetPanel, uiManager.CancelTargeting);
            Click(uiManager.errorPanelConfirmButton, uiManager.HideErrorPanel);
            Click(uiManager.gameOverButton, gameManager.ReturnToMainScene);
            // Scanning starts non-interactable.
            uiManager.scanButton.GetComponent<Button>().interactable = false;
            // Every overlay, profile panel and end-of-battle panel starts hidden.
            foreach (GameObject hidden in new[] { uiManager.errorPanel, uiManager.loadingPanel, uiManager.optionsPanel, uiManager.scanEffect, uiManager.adventureStartPanel, uiManager.commandsPanel,
                uiManager.selectTargetPanel, uiManager.backgroundBlocker, uiManager.notificationsBlocker, uiManager.playerCrewProfilePanel.gameObject, uiManager.enemyCrewProfilePanel.gameObject,
                uiManager.endPanel, uiManager.victoryPanel, uiManager.defeatPanel, uiManager.victoryRewardsBonusPanel, uiManager.gameOverButton })
            {
                hidden.SetActive(false);
            }
        }

        public static void LotteryScene()
        {
            LotterySceneController controller = Build<LotterySceneController>("LotterySceneController", null, c =>
            {
                c.lotteryPanel = Child(c.transform, "lotteryPanel");
                // requiredScratches is set to an empty array so that Build, which only fills null
                // fields, does not give it a one-element array.
                c.requiredScratches = new GameObject[0];
                // Nine scratch boxes, 90 by 90, are laid out in a 3 by 3 grid with 100 units
                // between origins. Box i sits in column i % 3 and row i / 3, so box 5 is at (200,
                // -100).
                c.scratchBoxes = new GameObject[9];
                for (int i = 0; i < 9; i++)
                {
                    c.scratchBoxes[i] = Build<ScratchBoxGenerator>("scratchBox" + i, c.lotteryPanel.transform).gameObject;
                    c.scratchBoxes[i].GetComponent<RectTransform>().sizeDelta = new Vector2(90f, 90f);
                    c.scratchBoxes[i].transform.localPosition = new Vector3(i % 3 * 100f, -(i / 3) * 100f, 0f);
                }
            });
            // The return button runs ScratchAndReturn; the lottery panel starts transparent and
            // the event system object starts inactive.
            controller.returnButton.onClick.AddListener(controller.ScratchAndReturn);
            controller.lotteryPanel.GetComponent<CanvasGroup>().alpha = 0f;
            controller.eventSystem.SetActive(false);
        }

        public static GameObject AllianceMenuPanel()
        {
            AllianceMenuPanel panel = Build<AllianceMenuPanel>("AllianceMenuPanel", null, p =>
            {
                // Both row prefabs are registered inside links so Build does not replace them with
                // plain child objects.
                p.allianceSearchResultPrefab = StandIn.RegisterPrefab(() =>
                {
                    AllianceMenuSearchResultsSelection row = Build<AllianceMenuSearchResultsSelection>("allianceSearchResult", null);
                    Click(row.gameObject, row.JoinButtonPressed);
                    return row.gameObject;
                });
                p.allianceMemberPrefab = StandIn.RegisterPrefab(() =>
                {
                    AllianceMenuMembersSelection row = Build<AllianceMenuMembersSelection>("allianceMember", null);
                    Click(row.gameObject, row.SettingsButtonPressed);
                    Click(row.settingsButton, row.SettingsButtonPressed);
                    // As built, the settings button is invisible and its group non-interactable,
                    // and the row's own Button is non-interactable.
                    row.settingsButton.GetComponent<CanvasGroup>().alpha = 0;
                    row.settingsButton.GetComponent<CanvasGroup>().interactable = false;
                    row.GetComponent<Button>().interactable = false;
                    return row.gameObject;
                });
            });
            Click(panel.mainBackground, panel.CloseMenu);
            // The search button is a new child of the search field.
            Click(Child(panel.allianceMenuSearchTextField.transform, "searchButton"), panel.SearchAlliances);
            // Ending an edit in the search field sends SearchAlliances with argument 0.
            panel.allianceMenuSearchTextField.GetComponent<InputField>().onEndEdit.AddListener(Bind(panel.allianceMenuSearchTextField, panel, "SearchAlliances", 0).Run);
            Click(panel.allianceMenuInfoLeaveButton, panel.LeaveAlliance);
            Click(panel.allianceMenuInfoEditButton, panel.OpenEditAlliance);
            Click(panel.allianceMenuInfoStationButton, panel.OpenEditStation);
            Click(panel.allianceMenuEditPanelBadgeButton, panel.OpenEditBadge);
            Click(panel.allianceMenuEditPanelLocationButton, panel.OpenEditLocation);
            Click(panel.allianceMenuEditPanelAllianceTypeButton, panel.ChangeAllianceType);
            Click(panel.allianceMenuEditPanelCancelButton, panel.CloseEditAlliance);
            Click(panel.allianceMenuEditPanelUpdateButton, panel.ConfirmEdit);
            Click(panel.allianceMenuMembersApproveButton, panel.ApproveMember);
            Click(panel.allianceMenuMembersPromoteButton, panel.PromoteMember);
            Click(panel.allianceMenuMembersDemoteButton, panel.DemoteMember);
            Click(panel.allianceMenuMembersKickButton, panel.KickMember);
            Click(panel.allianceMenuMembersFounderButton, panel.MakeMemberFounder);
            Click(panel.allianceMenuMembersOptionsPanel, panel.CloseMembersOptionsPanel);
            // The members options panel starts hidden.
            panel.allianceMenuMembersOptionsPanel.SetActive(false);
            return panel.gameObject;
        }

        static void Click(GameObject button, UnityEngine.Events.UnityAction action)
        {
            // This needs a Button on the object; objects made by Child always have one.
            button.GetComponent<Button>().onClick.AddListener(action);
        }

        public static GameObject AmmoCraftingMenuPanel()
        {
            AmmoCraftingMenuPanel panel = Build<AmmoCraftingMenuPanel>("AmmoCraftingMenuPanel", null, p =>
            {
                // Six selection buttons and six queue items are made, and queue i carries
                // queueIndex i.
                p.ammoCraftingMenuSelectionButtons = new GameObject[6];
                p.ammoCraftingMenuBuildItems = new GameObject[6];
                for (int i = 0; i < 6; i++)
                {
                    int index = i;
                    p.ammoCraftingMenuSelectionButtons[i] = Child(p.transform, "selection" + i);
                    p.ammoCraftingMenuBuildItems[i] = Build<AmmoCraftingQueue>("queue" + i, p.transform, q => q.queueIndex = index).gameObject;
                }
                // Each Parts call makes one new named child per selection button and picks its
                // requested part. The info icon, name, item icon, cost and stored arrays therefore
                // line up with the buttons by index.
                p.ammoCraftingMenuSelectionInfoIcons = Parts<GameObject>(p.ammoCraftingMenuSelectionButtons, "infoIcon");
                p.ammoCraftingMenuSelectionNameTexts = Parts<Text>(p.ammoCraftingMenuSelectionButtons, "nameText");
                p.ammoCraftingMenuSelectionItemIcons = Parts<GameObject>(p.ammoCraftingMenuSelectionButtons, "itemIcon");
                p.ammoCraftingMenuSelectionCostIcons = Parts<GameObject>(p.ammoCraftingMenuSelectionButtons, "costIcon");
                p.ammoCraftingMenuSelectionCostTexts = Parts<Text>(p.ammoCraftingMenuSelectionButtons, "costText");
                p.ammoCraftingMenuSelectionStoredTexts = Parts<Text>(p.ammoCraftingMenuSelectionButtons, "storedText");
            });
            // Each selection button gets pointer down, up and click entries, and each queue item
            // gets the same, all sending the slot index through EventTrigger rather than
            // Button.onClick.
            for (int i = 0; i < 6; i++)
            {
                On(panel.ammoCraftingMenuSelectionButtons[i], EventTriggerType.PointerDown, panel, "OnPointerDownCraftItem", i);
                On(panel.ammoCraftingMenuSelectionButtons[i], EventTriggerType.PointerUp, panel, "OnPointerUpCraftItem", i);
                On(panel.ammoCraftingMenuSelectionButtons[i], EventTriggerType.PointerClick, panel, "CraftItem", i);
                On(panel.ammoCraftingMenuSelectionInfoIcons[i], EventTriggerType.PointerClick, panel, "ShowAmmoCraftingSelectionInfoPanel", i);
                On(panel.ammoCraftingMenuBuildItems[i], EventTriggerType.PointerDown, panel, "OnPointerDownCancelItem", i);
                On(panel.ammoCraftingMenuBuildItems[i], EventTriggerType.PointerUp, panel, "OnPointerUpCancelItem", i);
                On(panel.ammoCraftingMenuBuildItems[i], EventTriggerType.PointerClick, panel, "CancelCraftingQueueItem", i);
            }
            On(panel.ammoCraftingMenuRushButton, EventTriggerType.PointerClick, panel, "RushCraftingQueue", 0);
            // Paging sends -1 for left and 1 for right; the rush and background entries send 0.
            On(panel.ammoCraftingMenuPageLeftButton, EventTriggerType.PointerClick, panel, "SwitchAmmoCraftingRoom", -1);
            On(panel.ammoCraftingMenuPageRightButton, EventTriggerType.PointerClick, panel, "SwitchAmmoCraftingRoom", 1);
            On(panel.subBackground, EventTriggerType.PointerClick, panel, "ShowAmmoCraftingMainMenu", 0);
            Click(panel.mainBackground, panel.CloseMenu);
            return panel.gameObject;
        }

        // A persistent call with an int argument, as a prefab's event entries carry them.
        public class Call : MonoBehaviour
        {
            /// <summary>
            /// receiver gets method called by name through SendMessage, with argument as its single
            /// value.
            /// </summary>
            public Component receiver;
            public string method;
            public int argument;

            public void Run()
            {
                receiver.SendMessage(method, argument);
            }

            // The event's own value (pointer data, a slider's value, a field's text) is not passed on.
            public void Run<T>(T value)
            {
                // The generic overload lets one Call subscribe to events that carry any argument
                // type.
                Run();
            }
        }

        static Call Bind(GameObject target, Component receiver, string method, int argument)
        {
            // Every binding adds a separate Call component to target, so one object can carry
            // several bindings, as each ammo selection button does.
            Call call = target.AddComponent<Call>();
            call.receiver = receiver;
            call.method = method;
            call.argument = argument;
            return call;
        }

        static void On(GameObject target, EventTriggerType type, Component receiver, string method, int argument)
        {
            // The entry's callback reaches Run<T>. target must already have an EventTrigger, which
            // Child adds to each object it creates.
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(Bind(target, receiver, method, argument).Run);
            target.GetComponent<EventTrigger>().triggers.Add(entry);
        }

        static T[] Parts<T>(GameObject[] cells, string name)
        {
            // For each cell a new child named name is created and the part of type T is taken from
            // it; the result keeps the order of cells.
            return Array.ConvertAll(cells, cell => (T)Part(Child(cell.transform, name), typeof(T)));
        }

        public static GameObject ChallengeMenuPanel()
        {
            ChallengeMenuPanel panel = Build<ChallengeMenuPanel>("ChallengeMenuPanel", null);
            Click(panel.joinButton, panel.JoinButtonClicked);
            Click(panel.matchButton, panel.MatchButtonClicked);
            Click(panel.collectButton, panel.CollectButtonClicked);
            Click(panel.cancelButton, panel.CancelChallengeClicked);
            // Parts that Build created directly under the panel are moved into the match loading
            // dialog, and the next set into the main menu frame, each keeping its local placement.
            foreach (Component part in new Component[] { panel.searchPanel.transform, panel.progressPanel.transform, panel.cancelButton.transform, panel.player1ProgressSlider, panel.player2ProgressSlider, panel.player1Icon.transform, panel.player2Icon.transform })
            {
                part.transform.SetParent(panel.matchLoadingDialog.transform, false);
            }
            foreach (Component part in new Component[] { panel.descriptionText, panel.achievementPanel.transform, panel.winParameterText, panel.loseParameterText, panel.joinButton.transform, panel.matchButton.transform, panel.collectButton.transform })
            {
                part.transform.SetParent(panel.mainMenuFrame.transform, false);
            }
            // Both progress sliders run from their default minimum up to 100.
            panel.player1ProgressSlider.maxValue = 100;
            panel.player2ProgressSlider.maxValue = 100;
            Click(panel.mainBackground, panel.CloseMenu);
            // The loading dialog and the join, match and collect buttons start hidden.
            foreach (GameObject hidden in new[] { panel.matchLoadingDialog, panel.joinButton, panel.matchButton, panel.collectButton })
            {
                hidden.SetActive(false);
            }
            return panel.gameObject;
        }

        public static GameObject ChatMenuPanel()
        {
            ChatMenuPanel menu = Build<ChatMenuPanel>("ChatMenuPanel", null, c =>
            {
                // Each tab is built inside the menu's links so its field is set before Build fills
                // the menu's remaining null Unity fields.
                PublicChatTab publicTab = Build<PublicChatTab>("publicChatPanel", c.transform, t =>
                {
                    t.chatCellPrefab = Prefab<PublicChatCell>("PublicChatCell");
                    t.publicChatCellControlPanel = Build<PublicChatCellControlPanel>("publicChatCellControlPanel", t.transform).gameObject;
                });
                // The control panel was built with no links, so its buttons are the children Build
                // filled in.
                PublicChatCellControlPanel control = publicTab.publicChatCellControlPanel.GetComponent<PublicChatCellControlPanel>();
                Click(control.friendButton, control.FriendButtonPressed);
                Click(control.blockButton, control.BlockButtonPressed);
                Click(control.reportButton, control.ReportButtonPressed);
                Click(control.shipButton, control.ViewShipButtonPressed);
                AllianceChatTab allianceTab = Build<AllianceChatTab>("allianceChatPanel", c.transform, t => t.chatCellPrefab = StandIn.RegisterPrefab(() => Build<AllianceChatCell>("AllianceChatCell", null, cell =>
                {
                    // Alliance chat cells get three named action buttons, all hidden as built.
                    cell.acceptButton = Child(cell.transform, "acceptButton");
                    cell.rejectButton = Child(cell.transform, "rejectButton");
                    cell.replayButton = Child(cell.transform, "replayButton");
                    Click(cell.acceptButton, cell.AcceptButtonPressed);
                    Click(cell.rejectButton, cell.RejectButtonPressed);
                    Click(cell.replayButton, cell.ReplayButtonPressed);
                    cell.acceptButton.SetActive(false);
                    cell.rejectButton.SetActive(false);
                    cell.replayButton.SetActive(false);
                }).gameObject));
                c.marketChatPanel = Build<MarketChatTab>("marketChatPanel", c.transform, t => t.chatCellPrefab = StandIn.RegisterPrefab(() => Build<MarketChatCell>("MarketChatCell", null, cell =>
                {
                    // The buy button sits two levels down, under a marketBuyPanel child, with a
                    // StableSpriteRenderScript icon object beneath it.
                    cell.marketBuyButton = Child(Child(cell.transform, "marketBuyPanel").transform, "marketBuyButton").GetComponent<Button>();
                    cell.marketBuyButtonIcon = Build<StableSpriteRenderScript>("marketBuyButtonIcon", cell.marketBuyButton.transform).gameObject;
                    Click(cell.marketBuyButton.gameObject, cell.BuyButtonPressed);
                }).gameObject)).gameObject;
                FriendsChatTab friendsTab = Build<FriendsChatTab>("friendsChatPanel", c.transform, t =>
                {
                    t.chatCellPrefab = Prefab<FriendChatCell>("FriendChatCell");
                    t.chatFriendSearchCellPrefab = Prefab<FriendSearchCell>("FriendSearchCell", cell => Click(cell.addButton, cell.AddButtonPressed));
                    t.chatFriendCellPrefab = StandIn.RegisterPrefab(() => Build<FriendCell>("FriendCell", null, cell =>
                    {
                        // Friend cells carry a StableSpriteRenderScript on the cell itself, a new
                        // Friend model, and a trophy icon object built here rather than by Build.
                        cell.gameObject.AddComponent<StableSpriteRenderScript>();
                        cell.friendModel = new Friend();
                        cell.cellTrophyIcon = Build<StableSpriteRenderScript>("cellTrophyIcon", cell.transform).gameObject;
                    }).gameObject);
                });
                Click(friendsTab.chatFriendDeleteButton, friendsTab.DeleteFriend);
                Click(friendsTab.chatFriendInfoPanelAcceptButton, friendsTab.AcceptFriendRequest);
                Click(friendsTab.chatFriendInfoPanelRejectButton, friendsTab.DeclineFriendRequest);
                // The friends tab's text field passes its text straight to UserDidInputText,
                // unlike the Call-based bindings, which drop it.
                friendsTab.chatTextFieldPrefab.GetComponent<InputField>().onEndEdit.AddListener(friendsTab.UserDidInputText);
                c.inboxChatPanel = Build<InboxChatTab>("inboxChatPanel", c.transform, t => t.chatCellPrefab = Prefab<InboxChatCell>("InboxChatCell", cell => Click(cell.inboxCollectButton.gameObject, cell.ClaimButtonPressed))).gameObject;
                Click(publicTab.chatSendButtonPrefab, publicTab.SendChatMessage);
                Click(allianceTab.chatSendButtonPrefab, allianceTab.SendChatMessage);
                Click(friendsTab.chatSendButtonPrefab, friendsTab.SendChatMessage);
                c.publicChatPanel = publicTab.gameObject;
                c.allianceChatPanel = allianceTab.gameObject;
                c.friendsChatPanel = friendsTab.gameObject;
            });
            // Tab buttons send TabClicked with their position in this array: 0 public, 1 alliance,
            // 2 market, 3 friends, 4 inbox.
            GameObject[] tabButtons = { menu.publicChatTabButton, menu.allianceChatTabButton, menu.marketChatTabButton, menu.friendsChatTabButton, menu.inboxChatTabButton };
            for (int i = 0; i < tabButtons.Length; i++)
            {
                Click(tabButtons[i], Bind(tabButtons[i], menu, "TabClicked", i).Run);
            }
            Click(menu.mainBackground, menu.CloseMenu);
            return menu.gameObject;
        }

        public static GameObject OptionsMenuPanel()
        {
            OptionsMenuPanel panel = Build<OptionsMenuPanel>("OptionsMenuPanel", null);
            Click(panel.mainBackground, panel.CloseMenu);
            Click(panel.optionsMenuLoginButton, panel.ShowLoginMenu);
            Click(panel.optionsMenuRegisterNewAccountButton, panel.RegisterNewAccountClicked);
            Click(panel.optionsMenuChatMuteButton, panel.ToggleChatMute);
            Click(panel.optionsMenuLanguageButton, panel.ChangeLocalizationLanguage);
            Click(panel.optionsMenuConfirmButton, panel.ConfirmOptions);
            Click(panel.optionsRegisterLoginMenuConfirmButton, panel.ConfirmLoginRegister);
            Click(panel.optionsRegisterLoginMenuCancelButton, panel.CloseLoginRegisterMenu);
            Click(panel.optionsMenuEULAText.gameObject, panel.ShowEULA);
            Click(panel.optionsMenuCreditsText.gameObject, panel.ShowCredits);
            Click(panel.optionsMenuPrivacyText.gameObject, panel.ShowPrivacy);
            Click(panel.optionsMenuHowToPlayText.gameObject, panel.ShowHowToPlay);
            // Both volume sliders trigger their update method by name with argument 0.
            panel.optionsMenuMusicSlider.onValueChanged.AddListener(Bind(panel.optionsMenuMusicSlider.gameObject, panel, "UpdateMusicVolume", 0).Run);
            panel.optionsMenuSoundSlider.onValueChanged.AddListener(Bind(panel.optionsMenuSoundSlider.gameObject, panel, "UpdateSoundVolume", 0).Run);
            return panel.gameObject;
        }

        public static GameObject Prefab<T>(string name, Action<T> wire = null) where T : Component
        {
            // The builder given to RegisterPrefab makes a parentless root of type T, applies the
            // optional wiring to it and returns its object.
            return StandIn.RegisterPrefab(() =>
            {
                T component = Build<T>(name, null);
                wire?.Invoke(component);
                return component.gameObject;
            });
        }

        public static T Build<T>(string name, Transform parent, Action<T> links = null) where T : Component
        {
            // The component is added to a fresh child of parent, or to a root object when parent
            // is null. links run before the reflection fill, so anything they set is kept.
            T component = Child(parent, name).AddComponent<T>();
            if (links != null)
            {
                links(component);
            }
            // Every public instance field of T that is still null, and whose type (or element
            // type, for arrays) is GameObject or a UnityEngine component, gets a new child object
            // named after the field. For example, a null Text field named titleText gets a child
            // titleText whose Text is stored, and a null GameObject[] field gets a one-element
            // array holding its new child.
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                // Value-type fields are skipped because their boxed value is never null. Types
                // with no namespace or outside UnityEngine, including the game's own components,
                // are left for links to set.
                if (field.GetValue(component) != null || type.Namespace == null || !type.Namespace.StartsWith("UnityEngine") || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                {
                    continue;
                }
                object value = Part(Child(component.transform, field.Name), type);
                if (field.FieldType.IsArray)
                {
                    Array array = Array.CreateInstance(type, 1);
                    array.SetValue(value, 0);
                    value = array;
                }
                field.SetValue(component, value);
            }
            return component;
        }

        static object Part(GameObject child, Type type)
        {
            // GameObject and Transform requests return the child itself or its transform. Other
            // types take the first matching component on the child or its descendants, inactive
            // ones included, and only when none matches is one added; a Button request therefore
            // returns the Button that Child already added.
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return child.transform;
            }
            foreach (Component c in child.GetComponentsInChildren<Component>(true))
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return child.AddComponent(type);
        }

        static GameObject Child(Transform parent, string name)
        {
            // A null parent leaves the object at the scene root; otherwise SetParent with false
            // keeps local rather than world placement.
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            // Every created object gets the eight standard components, in the order listed.
            foreach (Type type in standardComponents)
            {
                go.AddComponent(type);
            }
            return go;
        }
    }
}
