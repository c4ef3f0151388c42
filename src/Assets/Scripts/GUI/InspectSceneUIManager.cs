/*
 * Runs the interface of a scene for inspecting another player's ship. Awake hides the UI layer,
 * InitializeUI styles the two buttons and fades the layer in, and UpdateUI fills in the target's
 * name, alliance and trophies from gameManager. A scan costs 2 credits, shows the ship interior
 * and plays a sweep effect. DownloadAssetFiles starts a polling coroutine, AnimateLoadingText,
 * that reads the per-file percentages the download callback writes into a shared dictionary and
 * calls the finish delegate once every file counts as complete. Leaving the scene fades everything
 * out, then hands a paused additive scene load to SharedManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PixelStarships
{
    /// <summary>
    /// InspectSceneUIManager
    /// </summary>
    public class InspectSceneUIManager : TempSingleton<InspectSceneUIManager>
    {
        /// <summary>
        /// Supplies targetShip, targetUser, targetShipEntity, viewPort and background; it must be
        /// set before UpdateUI, a scan or a scene change.
        /// </summary>
        public InspectSceneController gameManager;

        /// <summary>
        /// Hidden in Awake, faded in by InitializeUI and faded out by FadeAll.
        /// </summary>
        public GameObject uiLayer;
        public GameObject selectionLayer;

        public GameObject errorPanel;
        public GameObject errorPanelConfirmButton;
        public Text errorTitleText;
        public Text errorMessageText;

        public GameObject loadingPanel;
        public Text loadingText;

        public GameObject optionsPanel;

        public GameObject notificationsBlocker;

        public GameObject scanEffect;
        public GameObject targetStatsPanel;
        public GameObject targetInfoPanel;
        public Text targetTrophyText;
        public Text targetNameText;
        public GameObject targetAllianceText;
        public GameObject targetAllianceIcon;
        public GameObject backButton;
        public Text backButtonText;
        public GameObject scanButton;
        public Text scanButtonText;

        /// <summary>
        /// Number of files in the current download batch; AnimateLoadingText divides by it, and
        /// that coroutine only starts when it is above zero.
        /// </summary>
        private int requiredDownload = 0;

        /// <summary>
        /// Maps each filename to its latest reported percentage (0 to 100); it is replaced at the
        /// start of every batch.
        /// </summary>
        private Dictionary<string, int> fileProgressDictionary = new Dictionary<string, int>();

        public bool mouseDragging;
        public bool mouseAttached;
        public GameObject mouseObject;
        public GameObject selectedObject;

        /// <summary>
        /// Set and cleared by the pointer callbacks to record which crew member and room the
        /// pointer is over.
        /// </summary>
        public GameObject enteredCrew;
        public GameObject enteredRoom;

        private float lastMouseDragPosY;
        private float mouseDragTimer;
        public float mouseDragTimeDelay = 0.2f;

        /// <summary>
        /// Set by the first GoToScene call and never cleared here, so later calls on this instance
        /// do nothing.
        /// </summary>
        private bool changingScenes;
        private SharedManager sharedManager;

        /// <summary>
        /// Awake
        /// </summary>
        void Awake () {
            sharedManager = Singleton<SharedManager>.Instance;

            // Only in play mode, so the layer stays visible when the scene is not playing.
            if (Application.isPlaying) {
                //hide the scene until initialized so we don't see the editor stuff
                uiLayer.SetActive (false);
            }
        }

        /// <summary>
        /// OnEnable
        /// </summary>
        void OnEnable () 
        {
        }

        /// <summary>
        /// InitializeUI
        /// </summary>
        public void InitializeUI () {
            sharedManager = Singleton<SharedManager>.Instance;

            // Both buttons share one sliced base sprite; the active and disabled sprites are
            // applied as their state sprites below.
            Sprite buttonSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey ("OpponentButton");
            sharedManager.SetImageWithUnitySprite(backButton.GetComponent<Image>(), buttonSprite, false, Image.Type.Sliced, false);
            sharedManager.SetImageWithUnitySprite(scanButton.GetComponent<Image>(), buttonSprite, false, Image.Type.Sliced, false);

            Sprite buttonActiveSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey ("OpponentButtonActive");
            Sprite buttonDisabledSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("OpponentButtonDisabled");
            Singleton<SharedManager>.Instance.SetImageSpriteStates(backButton.GetComponent<Button>(), buttonActiveSprite, buttonDisabledSprite);
            Singleton<SharedManager>.Instance.SetImageSpriteStates(scanButton.GetComponent<Button>(), buttonActiveSprite, buttonDisabledSprite);

            if (Application.isPlaying) {
                // Scan stays disabled until UpdateUI finds enough credits.
                scanButton.GetComponent<Button>().interactable = false;
                sharedManager.FadePanel(uiLayer, 1, 0.5f, true);
            }

            // The label shows the scan cost, 2, which matches the credit check in UpdateUI and the
            // deduction in ScanEnemyShip.
            scanButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Scan") + " 2";

            // The text set on the label in the scene is used as the localization key.
            backButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(backButtonText.text);
        }

        /// <summary>
        /// UpdateUI
        /// </summary>
        public void UpdateUI () {
            targetNameText.text = gameManager.targetShip.ShipName;
            // The alliance is shown only for a nonzero AllianceId and when the configuration does
            // not hide English.
            if (gameManager.targetUser.AllianceId != 0 && !SingletonManager<Configuration>.Instance.ShouldHideEnglish)
            {
                targetAllianceText.SetActive(true);
                targetAllianceText.GetComponent<Text>().text = gameManager.targetUser.AllianceName;
                sharedManager.SetImageWithUnitySprite(targetAllianceIcon.GetComponent<Image>(), gameManager.targetUser.AllianceSprite);
            }
            else
            {
                targetAllianceText.SetActive(false);
            }
            targetTrophyText.text = gameManager.targetUser.Trophy.ToString ();
            // Uses the same threshold of 2 credits. With 1 credit the button keeps the disabled
            // state set in InitializeUI and its text turns red. This method only ever enables the
            // button.
            if (SingletonManager<UserManager>.Instance.user.Credits >= 2) {
                scanButton.GetComponent<Button>().interactable = true;
                scanButtonText.color = Color.white;
            } else {
                //target button stays disabled
                scanButtonText.color = Color.red;
            }

            targetStatsPanel.SetActive(true);
            targetInfoPanel.SetActive(true);
            backButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// Return to MainScene
        /// </summary>
        public void ReturnToMainScene () {
            SingletonManager<SoundManager>.Instance.PlaySound ("Click.wav");
            MainSceneController.noWarpAnimation = true;
            GoToScene ("MainScene");
        }

        /// <summary>
        /// ScanEnemyShip
        /// </summary>
        public void ScanEnemyShip () {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            // Credits are deducted locally straight away; ScanShip gets no callback.
            SingletonManager<ShipManager>.Instance.ScanShip(gameManager.targetUser.Id, null);
            SingletonManager<UserManager>.Instance.user.Credits -= 2;
            scanButton.GetComponent<Button>().interactable = false;
            // The button stays disabled after a scan either way; the colour only shows whether
            // another scan could be afforded, e.g. 5 credits become 3, so the text is white.
            if (SingletonManager<UserManager>.Instance.user.Credits >= 2) {
                scanButtonText.color = Color.white;
            } else {
                //target button stays disabled
                scanButtonText.color = Color.red;
            }

            // Reveals the interior; GoToScene sets this alpha back to 0.
            gameManager.targetShipEntity.shipInterior.GetComponent<CanvasGroup>().alpha = 1;

            ScanAnimation();
        }

        /// <summary>
        /// ScanAnimation
        /// </summary>
        public void ScanAnimation () {
            // Resets the scale first, because the previous scan left x at 0.01.
            scanEffect.transform.localScale = Vector3.one;
            scanEffect.SetActive(true);
            // The effect squeezes to 0.01 width while the exterior fades out, both over 0.5 s, and
            // is deactivated at 0.6 s, just after both finish.
            sharedManager.ScaleToAction(null, scanEffect, new Vector3(0.01f, 1f, 1f), 0.5f);
            sharedManager.FadePanel(gameManager.targetShipEntity.shipExterior, 0, 0.5f, false, 0f, false);
            sharedManager.DelayDeactivate(scanEffect, 0.6f);
        }

        /// <summary>
        /// CreateRooms
        /// </summary>
        public void CreateRooms (ShipEntity shipEntity, Ship.ShipDelegate del) {
            // Room pointer events are routed to RoomMouseEvent.
            RoomManager.RoomButtonClickDelegate roomClickDel = new RoomManager.RoomButtonClickDelegate(RoomMouseEvent);
            SingletonManager<RoomManager>.Instance.CreateRooms(shipEntity, del, roomClickDel, null);
        }

        /// <summary>
        /// DownloadAssetFiles
        /// </summary>
        public void DownloadAssetFiles (Stack requiredStack, SimpleManager.GenericDelegate finishDel) {

            // A fresh dictionary keeps entries from an earlier batch from counting toward this
            // one.
            fileProgressDictionary = new Dictionary<string, int>();

            loadingText.text = "0%";
            requiredDownload = requiredStack.Count;

            // With an empty stack, finishDel runs at once and no loading panel appears.
            if (requiredDownload > 0)
            {

                loadingPanel.SetActive(true);
                // Nothing in the download path re-enables the back button; UpdateUI is what sets
                // it interactable again.
                backButton.GetComponent<Button>().interactable = false;

                // The coroutine is started before the downloads so that it polls from the first
                // report onward.
                StartCoroutine(AnimateLoadingText(finishDel));

                AssetFileManager.DownloadAssetsDelegate assetDownloadDel = new AssetFileManager.DownloadAssetsDelegate(AssetFilesDownloaded);
                SingletonManager<AssetFileManager>.Instance.downloadAssets(requiredStack, assetDownloadDel, 10);
            }
            else
            {
                //just finish
                finishDel();
            }

        }

        /// <summary>
        /// AssetFilesDownloaded
        /// </summary>
        public void AssetFilesDownloaded (string filename, int fileProgress, string message, bool success, System.Action failAction = null) {
            if (!success)
            {
                //a failed file is not retried: count it as done so the loading ends
                fileProgress = 100;
            }
            // A repeated report for a filename overwrites its earlier value, so each file adds at
            // most 100 to the total.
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
        /// AnimateLoadingText
        /// </summary>
        public IEnumerator AnimateLoadingText (SimpleManager.GenericDelegate del) {

            loadingPanel.SetActive(true);

            int progress = 0;

            // Integer division: the loop ends when the summed percentages divided by 100 reach the
            // file count. For 3 files at 100, 100 and 50, 250 / 100 = 2 < 3, so it continues and
            // shows 250 / 3 = 83%. When all three reach 100, 300 / 100 = 3 and the loop stops. It
            // ends only once every file has reported 100 or failed.
            while (progress / 100 < requiredDownload)
            {
                progress = 0;
                foreach (KeyValuePair<string, int> pair in fileProgressDictionary)
                {
                    progress += pair.Value;
                }

                loadingText.text = progress / requiredDownload + "%";

                // Polls once per physics step.
                yield return new WaitForFixedUpdate();
            }

            // The last value shown inside the loop can be below 100, so the final value is set
            // explicitly.
            loadingText.text = "100%";

            //wait one frame for the text to update so it looks complete
            yield return null;

            loadingPanel.SetActive(false);

            if (del != null)
            {
                del();
            }

        }

        /// <summary>
        /// CrewMouseEvent
        /// </summary>
        public void CrewMouseEvent (GameObject crew, EventTriggerType type, PointerEventData data) {
            // Every crew object must carry a CharacterEntity; events on crew that is not touchable
            // are ignored.
            CharacterEntity characterEntity = crew.GetComponent<CharacterEntity>();
            if (characterEntity.touchAble == false) {
                return;
            }

            switch (type) {
                case EventTriggerType.PointerEnter:
                    enteredCrew = crew;
                    // Entering a crew member also marks that crew member's room as entered.
                    enteredRoom = characterEntity.CurrentRoom.gameObject;
                    break;
                case EventTriggerType.PointerExit:
                    // Leaving the crew member clears only the crew, so enteredRoom keeps the crew
                    // member's room.
                    enteredCrew = null;
                    break;
                case EventTriggerType.BeginDrag:
                    break;
                case EventTriggerType.EndDrag:
                    break;
                case EventTriggerType.PointerClick:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// RoomMouseEvent
        /// </summary>
        public void RoomMouseEvent (GameObject room, EventTriggerType type, PointerEventData data) {
            switch (type) {
                case EventTriggerType.PointerEnter:
                    enteredRoom = room;
                    break;
                case EventTriggerType.PointerExit:
                    enteredRoom = null;
                    break;
                case EventTriggerType.PointerClick:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// GoToscene
        /// </summary>
        public void GoToScene (string scene) {
            // Ignores repeated presses while a transition is running.
            if (changingScenes == false)
            {
                changingScenes = true;

                // Hides the interior again, undoing the reveal done by a scan.
                gameManager.targetShipEntity.shipInterior.GetComponent<CanvasGroup>().alpha = 0;

                StartCoroutine(GoToSceneCoroutine(scene));
            }
        }

        /// <summary>
        /// GoToSceneCoroutine
        /// </summary>
        public IEnumerator GoToSceneCoroutine (string scene) {

            // A static flag tells other code that a transition is in progress; any speech still
            // playing is stopped.
            Configuration.sceneTransitioning = true;
            global::EasyTTSUtil.StopSpeech();

            // The scene is loaded additively with activation held back, so it does not appear
            // until SharedManager.ChangeScene receives the operation. The 1 s wait outlasts the
            // 0.5 s fade.
            AsyncOperation operation = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);

            operation.allowSceneActivation = false;

            FadeAll(0.5f);
            yield return new WaitForSeconds(1f);

            Singleton<SharedManager>.Instance.ChangeScene(scene, operation);
        }
        /// <summary>
        /// Fades the UI layer and viewport to 0. The background is faded through its material, and
        /// only when it is active in the hierarchy.
        /// </summary>
        public void FadeAll(float time = 0.5f)
        {
            sharedManager.FadePanel(uiLayer, 0.0f, time, false);
            sharedManager.FadePanel(gameManager.viewPort, 0.0f, time, false);

            if (gameManager.background.activeInHierarchy)
            {
                sharedManager.FadeMaterial(gameManager.background, 0.0f, time, false);
            }
        }

        /// <summary>
        /// The blocker is turned on before the panel shows the message; yesAction is passed to the
        /// panel controller.
        /// </summary>
        public void ShowOptionsPanel(string title, string message, System.Action<bool> yesAction = null, string yesString = null, string noString = null, string spriteKey = null, float countdownTime = 0)
        {
            notificationsBlocker.SetActive(true);

            optionsPanel.GetComponent<OptionPanelControoler>().UpdateMessage(title, message, yesString, noString, spriteKey, countdownTime, yesAction);
        }

        /// <summary>
        /// Plays a click and removes the blocker that ShowOptionsPanel turned on.
        /// </summary>
        public void OptionsDialogButtonClicked(bool yes)
        {
            SingletonManager<SoundManager>.Instance.PlaySound ("Click.wav");

            notificationsBlocker.SetActive(false);
        }
    }

}
