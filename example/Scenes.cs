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
        static readonly Type[] standardComponents = { typeof(CanvasGroup), typeof(Image), typeof(Button), typeof(Text), typeof(InputField), typeof(ScrollRect), typeof(Slider), typeof(EventTrigger) };

        public static void Register()
        {
            StandIn.RegisterScene("LoadingScene", LoadingScene);
            StandIn.RegisterScene("MainScene", MainScene);
            StandIn.RegisterScene("InspectScene", () => Build<InspectSceneUIManager>("InspectSceneUIManager", null));
            StandIn.RegisterScene("AdventureScene", () => Build<AdventureSceneUIManager>("AdventureSceneUIManager", null));
            StandIn.RegisterScene("LotteryScene", () => Build<LotterySceneController>("LotterySceneController", null));
            foreach (string name in new[] { "BattleScene", "IntroScene", "CrewDisplayScene", "RewardCollectionScene" })
            {
                StandIn.RegisterScene(name, () => { });
            }
            StandIn.RegisterScene("BattleScene", () => Build<BattleChatPanel>("BattleChatPanel", null, p => p.chatCellPrefab = Prefab<BattleChatCell>("BattleChatCell")));
            StandIn.RegisterResource("MenuPrefabs/ChatMenuPanel", StandIn.RegisterPrefab(ChatMenuPanel));
            StandIn.RegisterResource("MenuPrefabs/CharacterMenuPanel", Prefab<CharacterMenuPanel>("CharacterMenuPanel"));
            StandIn.RegisterResource("MenuPrefabs/GymMenuPanel", Prefab<GymMenuPanel>("GymMenuPanel"));
            StandIn.RegisterResource("MenuPrefabs/RoomMenuPanel", Prefab<RoomMenuPanel>("RoomMenuPanel"));
            StandIn.RegisterResource("MenuPrefabs/CrewPurchasePanel", Prefab<CrewPurchasePanel>("CrewPurchasePanel"));
            StandIn.RegisterResource("MenuPrefabs/TrainingResultsMenuPanel", Prefab<TrainingResultsMenuPanel>("TrainingResultsMenuPanel"));
            StandIn.RegisterResource("MenuPrefabs/ChallengeMenuPanel", StandIn.RegisterPrefab(() => ChallengeMenuPanel().gameObject));
        }

        public static void LoadingScene()
        {
            DownloadSceneController controller = Build<DownloadSceneController>("DownloadSceneController", null, c =>
            {
                c.loadingBar = Child(c.transform, "loadingBar").AddComponent<ProgressBar.ProgressBarBehaviour>();
                c.dialogOptionsPanel = Build<OptionPanelControoler>("dialogOptionsPanel", c.transform).gameObject;
            });
            controller.notificationPanel.GetComponent<Button>().onClick.AddListener(controller.HideNotificationPanel);
            controller.notificationPanel.SetActive(false);
            controller.dialogOptionsPanel.SetActive(false);
            controller.loadingAssetPanel.SetActive(false);
            controller.loadingDebugText.gameObject.SetActive(false);
            controller.debugServerText.gameObject.SetActive(false);
        }

        public static void MainScene()
        {
            MainSceneController gameManager = Build<MainSceneController>("MainSceneController", null);
            MainSceneUIManager uiManager = Build<MainSceneUIManager>("MainSceneUIManager", null, ui =>
            {
                ui.gameManager = gameManager;
                ui.popupPanel = Build<PopupPanel>("popupPanel", ui.transform);
                ui.optionPanel = Build<OptionPanelControoler>("optionPanel", ui.transform);
                ui.selectionMenu = Build<SelectionMenu>("selectionMenu", ui.transform).gameObject;
                ui.inventoryPanel = Child(ui.transform, "inventoryPanel");
                ui.inventoryCharacterScroller = Child(ui.inventoryPanel.transform, "inventoryCharacterScroller");
                ui.inventoryCharacterList = Child(ui.inventoryCharacterScroller.transform, "inventoryCharacterList");
                ui.inventoryEquipmentList = Child(ui.inventoryPanel.transform, "inventoryEquipmentList");
                ui.inventoryRoomList = Child(ui.inventoryPanel.transform, "inventoryRoomList");
                ui.mouseAttachPrefab = StandIn.RegisterPrefab(() => Child(null, "mouseAttachPrefab"));
            });
            foreach (GameObject hidden in new[] { uiManager.popupPanel.gameObject, uiManager.optionPanel.gameObject, uiManager.selectionMenu, uiManager.loadingPanel, uiManager.selectionBlocker, uiManager.selectionHighlight })
            {
                hidden.SetActive(false);
            }
        }

        public static ChallengeMenuPanel ChallengeMenuPanel()
        {
            ChallengeMenuPanel panel = Build<ChallengeMenuPanel>("ChallengeMenuPanel", null);
            panel.joinButton.GetComponent<Button>().onClick.AddListener(panel.JoinButtonClicked);
            panel.matchButton.GetComponent<Button>().onClick.AddListener(panel.MatchButtonClicked);
            panel.collectButton.GetComponent<Button>().onClick.AddListener(panel.CollectButtonClicked);
            panel.cancelButton.GetComponent<Button>().onClick.AddListener(panel.CancelChallengeClicked);
            foreach (Component part in new Component[] { panel.searchPanel.transform, panel.progressPanel.transform, panel.cancelButton.transform, panel.player1ProgressSlider, panel.player2ProgressSlider, panel.player1Icon.transform, panel.player2Icon.transform })
            {
                part.transform.SetParent(panel.matchLoadingDialog.transform, false);
            }
            foreach (Component part in new Component[] { panel.descriptionText, panel.achievementPanel.transform, panel.winParameterText, panel.loseParameterText, panel.joinButton.transform, panel.matchButton.transform, panel.collectButton.transform })
            {
                part.transform.SetParent(panel.mainMenuFrame.transform, false);
            }
            panel.player1ProgressSlider.maxValue = 100;
            panel.player2ProgressSlider.maxValue = 100;
            panel.matchLoadingDialog.SetActive(false);
            return panel;
        }

        public static GameObject ChatMenuPanel()
        {
            return Build<ChatMenuPanel>("ChatMenuPanel", null, c =>
            {
                c.publicChatPanel = Build<PublicChatTab>("publicChatPanel", c.transform, t =>
                {
                    t.chatCellPrefab = Prefab<PublicChatCell>("PublicChatCell");
                    t.publicChatCellControlPanel = Build<PublicChatCellControlPanel>("publicChatCellControlPanel", t.transform).gameObject;
                }).gameObject;
                c.allianceChatPanel = Build<AllianceChatTab>("allianceChatPanel", c.transform, t => t.chatCellPrefab = StandIn.RegisterPrefab(() => Build<AllianceChatCell>("AllianceChatCell", null, cell =>
                {
                    cell.acceptButton = Child(cell.transform, "acceptButton");
                    cell.rejectButton = Child(cell.transform, "rejectButton");
                    cell.replayButton = Child(cell.transform, "replayButton");
                    cell.acceptButton.SetActive(false);
                    cell.rejectButton.SetActive(false);
                    cell.replayButton.SetActive(false);
                }).gameObject)).gameObject;
                c.marketChatPanel = Build<MarketChatTab>("marketChatPanel", c.transform, t => t.chatCellPrefab = StandIn.RegisterPrefab(() => Build<MarketChatCell>("MarketChatCell", null, cell =>
                {
                    cell.marketBuyButton = Child(Child(cell.transform, "marketBuyPanel").transform, "marketBuyButton").GetComponent<Button>();
                    cell.marketBuyButtonIcon = Build<StableSpriteRenderScript>("marketBuyButtonIcon", cell.marketBuyButton.transform).gameObject;
                }).gameObject)).gameObject;
                c.friendsChatPanel = Build<FriendsChatTab>("friendsChatPanel", c.transform, t =>
                {
                    t.chatCellPrefab = Prefab<FriendChatCell>("FriendChatCell");
                    t.chatFriendSearchCellPrefab = Prefab<FriendSearchCell>("FriendSearchCell");
                    t.chatFriendCellPrefab = StandIn.RegisterPrefab(() => Build<FriendCell>("FriendCell", null, cell =>
                    {
                        cell.gameObject.AddComponent<StableSpriteRenderScript>();
                        cell.cellTrophyIcon = Build<StableSpriteRenderScript>("cellTrophyIcon", cell.transform).gameObject;
                    }).gameObject);
                }).gameObject;
                c.inboxChatPanel = Build<InboxChatTab>("inboxChatPanel", c.transform, t => t.chatCellPrefab = Prefab<InboxChatCell>("InboxChatCell")).gameObject;
            }).gameObject;
        }

        public static GameObject Prefab<T>(string name) where T : Component
        {
            return StandIn.RegisterPrefab(() => Build<T>(name, null).gameObject);
        }

        public static T Build<T>(string name, Transform parent, Action<T> links = null) where T : Component
        {
            T component = Child(parent, name).AddComponent<T>();
            if (links != null)
            {
                links(component);
            }
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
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
            GameObject go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            foreach (Type type in standardComponents)
            {
                go.AddComponent(type);
            }
            return go;
        }
    }
}
