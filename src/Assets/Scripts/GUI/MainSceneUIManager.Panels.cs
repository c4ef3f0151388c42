/*
 * Handles the main scene's UI: leaving the scene, option and wait dialogs, resource, status and
 * info text, equipment inventory sync, asset downloads, and room selection. Selection works
 * through shared state. selectedObject records the pick, the inner layer is dimmed, the HUD is
 * hidden, the click detector and selection layer catch clicks, and static MainSceneController
 * flags tell the controller to ignore the mouse. A Deselect method restores all of it. The
 * managers are resolved in Awake, so most methods rely on Awake having run.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    public partial class MainSceneUIManager : TempSingleton<MainSceneUIManager>
    {
        public MainSceneController gameManager;
        private SharedManager sharedManager;
        private SpriteManager spriteManager;
        private LocalizationManager localizationManager;
        public GameObject menuPanel;
        public GameObject loadingPanel;
        public Text loadingText;
        public GameObject uiLayer;
        public GameObject selectionLayer;
        public GameObject selectionBlocker;
        public GameObject selectionHighlight;
        public GameObject selectionMenu;
        public GameObject mouseAttachPrefab;
        public GameObject inventoryPanel;
        public GameObject inventoryCharacterScroller;
        public GameObject inventoryCharacterList;
        public GameObject inventoryEquipmentList;
        public GameObject inventoryRoomList;
        public GameObject characterInventoryIcon;
        public Text characterSortText;
        public Text mineralText;
        public Text gasText;
        public Text starbuxText;
        public Text crewText;
        public Text playerNameText;
        public Text trophyText;
        public Text allianceNameText;
        public PopupPanel popupPanel;
        public OptionPanelControoler optionPanel;
        public Sprite starbuxSprite;
        public Sprite rushSprite;
        public GameObject selectedObject;
        public CharacterEntity selectedCharacter;
        public RoomEntity selectedRoom;
        public GameObject mouseObject;
        public GameObject mouseAttachment;
        public bool mouseAttached;
        private bool beginDrag;
        private Vector3 initDragPos;
        private Action optionsPanelYesAction;
        private SortType currentSort;
        /// <summary>
        /// Ensures that repeated GoToScene calls start only one scene change.
        /// </summary>
        private bool changingScenes;
        /// <summary>
        /// The selected room's original parent and local position. RoomInputEvent reparents the
        /// room, and DeselectRoom uses these to put it back.
        /// </summary>
        private Transform selectedRoomParent;
        private Vector3 selectedRoomPosition;

        public SortType CurrentSort
        {
            get { return currentSort; }
            // Any value outside 0 to WPN becomes 0. For example, WPN + 1 wraps back to the first
            // sort.
            set { currentSort = (SortType)Mathf.Max(0, (int)value <= (int)SortType.WPN ? (int)value : 0); }
        }

        private void Awake()
        {
            sharedManager = Singleton<SharedManager>.Instance;
            spriteManager = SingletonManager<SpriteManager>.Instance;
            localizationManager = SingletonManager<LocalizationManager>.Instance;
            // Falls back to a scene lookup when the controller is not assigned in the inspector.
            if (gameManager == null)
            {
                gameManager = TempSingleton<MainSceneController>.Instance;
            }
        }

        public void GoToScene(string sceneName)
        {
            if (!changingScenes)
            {
                changingScenes = true;
                StartCoroutine(GoToSceneCoroutine(sceneName));
            }
        }

        private IEnumerator GoToSceneCoroutine(string sceneName)
        {
            Configuration.sceneTransitioning = true;
            global::EasyTTSUtil.StopSpeech();
            // Loads additively with activation held back, so the fade plays while loading.
            // SharedManager.ChangeScene later activates the new scene and unloads this one.
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            operation.allowSceneActivation = false;
            // activate is false, so both panels only fade out over 0.5 s, matching the wait below.
            sharedManager.FadePanel(uiLayer, 0f, 0.5f, false);
            sharedManager.FadePanel(gameManager.viewPort, 0f, 0.5f, false);
            yield return new WaitForSeconds(0.5f);
            sharedManager.ChangeScene(sceneName, operation);
        }

        public void ShowOptionsPanel(string title, string message, Action yesAction, float countdownTime = 0)
        {
            selectionBlocker.SetActive(true);
            // The blocker covers the screen while the dialog is open and is hidden whichever
            // answer is given. yesAction runs only on yes.
            optionPanel.UpdateMessage(title, message, null, null, null, countdownTime, yes =>
            {
                selectionBlocker.SetActive(false);
                if (yes && yesAction != null)
                {
                    yesAction();
                }
            });
        }

        public void ShowOptionsPanel(string title, string message, Action<bool> resultAction, string yesString, string noString)
        {
            selectionBlocker.SetActive(true);
            // This overload reports either answer to resultAction, with custom button labels and
            // no countdown.
            optionPanel.UpdateMessage(title, message, yesString, noString, null, 0f, yes =>
            {
                selectionBlocker.SetActive(false);
                if (resultAction != null)
                {
                    resultAction(yes);
                }
            });
        }

        public void ShowWaitPanel(string message)
        {
            loadingText.text = message;
            loadingPanel.SetActive(true);
        }

        public void CloseWaitPanel()
        {
            loadingPanel.SetActive(false);
        }

        public void ShowInsufficientStarbuxDialogue(int starbuxRequired)
        {
            // The arguments fill {0} with the amount required, {1} with the localized currency
            // name and {2} with the user's current credits.
            string message = string.Format(localizationManager.GetLocalizedText("You need {0} {1} but you only have {2}."), starbuxRequired, localizationManager.GetLocalizedText("Starbux"), SingletonManager<UserManager>.Instance.user.Credits);
            ShowOptionsPanel(localizationManager.GetLocalizedText("Not enough Starbux"), message, null);
        }

        public void ConvertStarbuxToResource(Item resourceItem, int resourceAmount, int starbuxCost, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("itemId", resourceItem.ItemId);
            form.AddField("amount", resourceAmount);
            form.AddField("starbuxCost", starbuxCost);
            form.AddField("accessToken", SingletonManager<UserManager>.Instance.userLogin.accessToken);
            // A null error means success, which plays the sound and refreshes the resource text.
            // completeAction is called in both cases and must not be null.
            SingletonManager<ShipManager>.Instance.PostShipAction("/UserService/ConvertStarbuxToResource", form, error =>
            {
                if (error == null)
                {
                    SingletonManager<SoundManager>.Instance.PlaySound("starbux.wav");
                    UpdateResourcePanel();
                }
                completeAction(error);
            });
        }

        public void StartDownloadAssets(Stack requiredFiles, Action finishAction, FileDownloadCategory category = FileDownloadCategory.MainScene, bool silent = false)
        {
            Stack stack = requiredFiles;
            // When no stack is given, it is built from files in this category that are missing
            // locally or older than the server's DateUpdated.
            if (stack == null)
            {
                stack = new Stack();
                foreach (File file in SingletonManager<FileManager>.Instance.fileList.ToArray())
                {
                    string path = SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles/" + file.AwsFilename;
                    if (file.FileDownloadCategory == category && (!System.IO.File.Exists(path) || SingletonManager<AssetFileManager>.Instance.GetLastModifiedDateOfFile(path) < file.DateUpdated))
                    {
                        stack.Push(file);
                    }
                }
            }
            // Counted before the stack is handed to the downloader.
            int required = stack.Count;
            // With nothing to download, finishAction runs at once and no wait panel appears.
            if (required == 0)
            {
                if (finishAction != null)
                    finishAction();
                return;
            }
            if (!silent)
            {
                ShowWaitPanel(localizationManager.GetLocalizedText("Downloading..."));
            }
            // Both are captured by the callback and shared across every per-file report.
            int finished = 0;
            bool failed = false;
            SingletonManager<AssetFileManager>.Instance.downloadAssets(stack, (filename, fileProgress, message, success, failAction) =>
            {
                // After the first failure every later report is ignored, so only one popup appears
                // and finishAction never runs.
                if (failed)
                {
                    return;
                }
                if (!success)
                {
                    failed = true;
                    CloseWaitPanel();
                    ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), message, true);
                }
                else if (fileProgress >= 100 && ++finished >= required)
                {
                    CloseWaitPanel();
                    if (finishAction != null)
                        finishAction();
                }
            });
        }

        public void UpdateResourcePanel()
        {
            Ship ship = gameManager.playerShipEntity.ship;
            // Shown as current/capacity, for example "1200/5000".
            mineralText.text = ship.TotalMinerals + "/" + ship.MineralCapacity;
            gasText.text = ship.TotalGas + "/" + ship.GasCapacity;
            starbuxText.text = SingletonManager<UserManager>.Instance.user.Credits.ToString();
        }

        public void UpdateAllResourcePanels()
        {
            UpdateResourcePanel();
            UpdateStatusPanel();
            UpdateInfoPanel();
        }

        public void UpdateStatusPanel()
        {
            Ship ship = gameManager.playerShipEntity.ship;
            crewText.text = ship.TotalCrewInShip + "/" + ship.CrewCapacity;
        }

        public void UpdateInfoPanel()
        {
            User user = SingletonManager<UserManager>.Instance.user;
            playerNameText.text = user.Name;
            trophyText.text = user.Trophy.ToString();
            // The alliance name appears only when AllianceId is non-zero.
            allianceNameText.text = user.AllianceId != 0 ? user.AllianceName : string.Empty;
        }

        public void UpdateInventories()
        {
            Ship ship = gameManager.playerShipEntity.ship;
            // The first pass removes "Item<id>" entries whose item is no longer on the ship.
            // Children with other names are left alone.
            foreach (Transform entry in inventoryEquipmentList.transform)
            {
                int itemId;
                if (entry.name.StartsWith("Item") && int.TryParse(entry.name.Substring(4), out itemId) && ship.GetItemById(itemId) == null)
                {
                    Destroy(entry.gameObject);
                }
            }
            // The second pass creates or updates an entry for each equipment item. ToArray
            // iterates over a snapshot of the list.
            foreach (Item item in ship.itemList.ToArray())
            {
                if (item.ItemDesign != null && item.ItemDesign.ItemType == ItemType.Equipment)
                {
                    RefreshEquipmentInInventory(item);
                }
            }
        }

        public void RefreshEquipmentInInventory(Item item)
        {
            // There are three cases. A missing entry with a positive quantity is created. An
            // existing entry with quantity zero or less is destroyed. Otherwise the entry's
            // "Quantity" Text is updated.
            Transform entry = inventoryEquipmentList.transform.Find("Item" + item.ItemId);
            if (entry == null)
            {
                if (item.Quantity > 0)
                {
                    gameManager.CreateEquipment(item);
                }
            }
            else if (item.Quantity <= 0)
            {
                Destroy(entry.gameObject);
            }
            else
            {
                entry.Find("Quantity").GetComponent<Text>().text = item.Quantity.ToString();
            }
        }

        public void ShowInventory()
        {
            inventoryPanel.SetActive(true);
        }

        public void HideInventory()
        {
            inventoryPanel.SetActive(false);
        }

        public void HideSelectionMenu()
        {
            // Clears the static flags so MainSceneController handles the mouse again, and stops
            // the selection layer from catching clicks.
            MainSceneController.selectionMenuOpened = false;
            MainSceneController.ignoreMouse = false;
            selectionLayer.GetComponent<Image>().raycastTarget = false;
            selectionMenu.SetActive(false);
        }

        public void SetUILayerState(bool state)
        {
            CanvasGroup group = uiLayer.GetComponent<CanvasGroup>();
            // Alpha, interaction and raycasts change together, so a hidden HUD cannot be clicked.
            group.alpha = state ? 1f : 0f;
            group.interactable = state;
            group.blocksRaycasts = state;
        }

        public void Deselect()
        {
            // With nothing selected, this still resets the dimming, HUD, highlight, detector and
            // menu. It acts as a general reset.
            if (selectedObject == null)
            {
                gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 1f;
                SetUILayerState(true);
                selectionHighlight.SetActive(false);
                gameManager.playerShipEntity.clickDetector.SetActive(false);
                HideSelectionMenu();
            }
            else if (selectedObject.GetComponent<CharacterEntity>() != null)
            {
                DeselectCrew();
            }
            else if (selectedObject.GetComponent<RoomEntity>() != null)
            {
                DeselectRoom();
            }
            else if (selectedObject.GetComponent<ModuleEntity>() != null)
            {
                DeselectModule();
            }
            else
            {
                DeselectItem();
            }
        }

        public void DeselectRoom(bool resetRoomPos = true)
        {
            gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 1f;
            SetUILayerState(true);
            if (selectedObject != null && selectedObject.GetComponent<RoomEntity>() != null && selectedRoomParent != null)
            {
                // worldPositionStays is !resetRoomPos. When resetting, the saved local position is
                // restored; otherwise the room keeps its on-screen spot under the old parent.
                selectedObject.transform.SetParent(selectedRoomParent, !resetRoomPos);
                if (resetRoomPos)
                {
                    selectedObject.transform.localPosition = selectedRoomPosition;
                }
            }
            // Cleared in every case, so the next selection starts fresh.
            selectedRoomParent = null;
            selectedObject = null;
            selectionHighlight.SetActive(false);
            gameManager.playerShipEntity.clickDetector.SetActive(false);
            HideSelectionMenu();
        }

        public void RoomInputEvent(GameObject room, EventTriggerType type, PointerEventData data = null)
        {
            RoomEntity roomEntity = room.GetComponent<RoomEntity>();
            // Only clicks count. They are ignored while a sub-menu is open or when the object has
            // no RoomEntity with room data.
            if (type != EventTriggerType.PointerClick || MainSceneController.subMenuOpened || roomEntity == null || roomEntity.room == null)
            {
                return;
            }
            // Clicking the selected room deselects it. Clicking another room deselects the first
            // one, then selects the new one.
            if (selectedObject != null)
            {
                bool sameRoom = selectedObject == room;
                Deselect();
                if (sameRoom)
                {
                    return;
                }
            }
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", room.transform.position);
            ShipEntity shipEntity = gameManager.playerShipEntity;
            selectedRoom = roomEntity;
            selectedObject = room;
            // Dims the rest of the interior to half alpha and hides the HUD.
            shipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 0.5f;
            SetUILayerState(false);
            shipEntity.clickDetector.SetActive(true);

            RectTransform roomRect = room.GetComponent<RectTransform>();
            Image highlightImage = selectionHighlight.GetComponent<Image>();
            // The highlight image's alpha is reset to 0 on each selection.
            Color highlightColor = highlightImage.color;
            highlightColor.a = 0f;
            highlightImage.color = highlightColor;
            selectionHighlight.SetActive(true);
            selectionHighlight.GetComponent<RectTransform>().sizeDelta = roomRect.sizeDelta;
            // Parenting the highlight next to the room puts both in the same local space. Its
            // centre is the room position plus the rect centre. For example, a room at (96, -48)
            // with a 64×32 rect and top-left pivot gives (128, -64).
            selectionHighlight.transform.SetParent(room.transform.parent);
            selectionHighlight.transform.localScale = Vector3.one;
            selectionHighlight.transform.localPosition = new Vector3(room.transform.localPosition.x + roomRect.rect.center.x, room.transform.localPosition.y + roomRect.rect.center.y, 0f);
            // Reparenting keeps the world position. Scale is reset afterwards so the highlight is
            // not stretched.
            selectionHighlight.transform.SetParent(selectionLayer.transform);
            selectionHighlight.transform.localScale = Vector3.one;

            selectedRoomParent = room.transform.parent;
            selectedRoomPosition = room.transform.localPosition;
            // The room moves under the highlight at the same screen spot. It then draws on the
            // selection layer instead of with its former parent.
            room.transform.SetParent(selectionHighlight.transform, true);

            MainSceneController.selectionMenuOpened = true;
            MainSceneController.ignoreMouse = true;
            selectionLayer.GetComponent<Image>().raycastTarget = true;
            // Only the room panel is shown; the menu is centred on the highlight and sized to the
            // room.
            SelectionMenu menu = selectionMenu.GetComponent<SelectionMenu>();
            menu.characterMenuPanel.SetActive(false);
            menu.moduleMenuPanel.SetActive(false);
            menu.roomMenuPanel.SetActive(true);
            menu.roomMenuPanel.transform.localScale = Vector3.one;
            selectionMenu.SetActive(true);
            selectionMenu.transform.localPosition = selectionHighlight.transform.localPosition;
            SetSelectionMenuSize(roomRect.sizeDelta);
        }

        public void OpenTrainingResultsMenu(CharacterEntity characterEntity, TrainingDesign trainingDesign)
        {
            // The flag makes RoomInputEvent ignore clicks. Each call loads the prefab and creates
            // a new panel.
            MainSceneController.subMenuOpened = true;
            GameObject menu = Instantiate(Resources.Load("MenuPrefabs/TrainingResultsMenuPanel"), menuPanel.transform) as GameObject;
            menu.SetActive(true);
            TrainingResultsMenuPanel panel = menu.GetComponent<TrainingResultsMenuPanel>();
            panel.characterEntity = characterEntity;
            panel.trainingDesign = trainingDesign;
            panel.OpenMenu();
        }

        public IEnumerator AttachObjectToMouse(GameObject target)
        {
            mouseAttached = true;
            // The target follows the pointer on the first zoom canvas while the left button is
            // held. Releasing the button or clearing mouseAttached ends the loop.
            while (mouseAttached && Input.GetMouseButton(0))
            {
                target.transform.position = sharedManager.ConvertScreenToCanvasPosition(Input.mousePosition, gameManager.zoomCanvas[0]);
                yield return null;
            }
            mouseAttached = false;
        }

        public void ClearMouseAttachments()
        {
            // Clearing the flag stops AttachObjectToMouse on its next frame.
            mouseAttached = false;
            mouseObject = null;
            if (mouseAttachment != null)
            {
                Destroy(mouseAttachment);
            }
            mouseAttachment = null;
        }

        public void AllowMainSceneUpdate()
        {
            // Restores mouse handling and viewport interaction only; selection and sub-menu flags
            // are left unchanged.
            MainSceneController.ignoreMouse = false;
            gameManager.viewPort.GetComponent<CanvasGroup>().interactable = true;
        }

        public void SetSelectionMenuSize(Vector2 size)
        {
            selectionMenu.GetComponent<RectTransform>().sizeDelta = size;
        }
    }
}
