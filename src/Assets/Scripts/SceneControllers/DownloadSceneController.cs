/*
 * Runs the loading screen. It downloads the server settings, then the player's login, then a fixed
 * chain of data tables, then the player's ship and finally the asset files the next scene needs,
 * and then hands over to the intro or main scene. Control moves through completion callbacks, each
 * of which starts the next step. Every table completion ends in CompleteXMLDownload, which records
 * a distinct url on nameStack and lets CheckTableProgress start the next batch once the count
 * reaches 2, 9, 18 or 28. All failures share one downloadFails counter: up to five retries run,
 * after which a panel offers to reload the loading scene. The next scene is preloaded without
 * activation once the ship arrives, and it switches in after every asset file reports full
 * progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PixelStarships
{
    /// <summary>
    /// Scene controller whose download callbacks drive the whole loading sequence; the asset
    /// callback checks TempSingleton&lt;DownloadSceneController&gt;.Instance before touching the
    /// UI.
    /// </summary>
    public class DownloadSceneController : TempSingleton<DownloadSceneController>
    {
        /// <summary>
        /// The three static flags are reset in Awake on every load of this scene and are set to
        /// true as each stage finishes, so other code can poll how far loading has got.
        /// </summary>
        public static bool dataDownloadComplete = false;
        public static bool assetDownloadComplete = false;
        public static bool sceneComplete = false;

        /// <summary>
        /// Activated in Start and destroyed in LoadNextScene, so this scene's input handling lasts
        /// only until the hand-over to the next scene.
        /// </summary>
        public GameObject eventSystem;

        /// <summary>
        /// Every canvas in this array is faded to zero in GoToSceneCoroutine before the scene
        /// change.
        /// </summary>
        public GameObject[] canvases;
        public ProgressBar.ProgressBarBehaviour loadingBar;
        public Text versionText;
        public Text hintText;
        public GameObject titleImage;
        public GameObject loadingBG;
        public GameObject loadingFG;

        //Notification panel
        public GameObject notificationPanel;
        //Option Panel
        public GameObject dialogOptionsPanel;

        public Text notificationTitleText;
        public Text notificationMessageText;
        public Text notificationConfirmText;

        public GameObject loadingAssetPanel;
        public Text loadingAssetPanelText;
        public Text loadingDebugText;

        public Text debugServerText;

        /// <summary>
        /// Full length in seconds of the intro animation; the background and bar fades use half of
        /// it, and ShowLoadingSceneObjects is delayed by all of it.
        /// </summary>
        public float animTime = 1.5f;
        /// <summary>
        /// Set in Awake and used only to log the total loading time once the assets are ready.
        /// </summary>
        DateTime lastTimeCheck;
        /// <summary>
        /// Only one pending close action is held at a time: each ShowNotificationPanel call
        /// replaces it, and HideNotificationPanel runs whichever was stored last.
        /// </summary>
        Action notificationPanelCloseAction = null;

        /// <summary>
        /// Holds one entry per finished table, keyed by url (or a "Skip" placeholder), so its Count
        /// is the progress measure that CheckTableProgress turns into the next stage.
        /// </summary>
        Stack nameStack;

        /// <summary>
        /// Shown one at a time by ShowHints and passed through localization before display; the
        /// text is used as the lookup key.
        /// </summary>
        static readonly string[] hints = {
                                 "You can fire unwanted crew by dragging them into space",
                                 "Starships were meant to fly",
                                 "Donate crew to your alliance by dragging them to the council",
                                 "Tips are supposed to go here...",
                                 "Placing starbux in galaxies...",
                                 "Bug 1 : Engineer 0",
                                 "Happy happy... Joy joy...",
                                 "Don't forget to tell your mum how awesome Pixel Starships is...",
                                 "If you didn't turn on push notifications, you're missing out...",
                                 "www.pixelstarships.com - tell your friends to go there",
                                 "C is for cookie, that's good enough for me, oh cookie cookie start with C",
                                 "The shield system can effectively counter most energy weapons",
                                 "Assigning power to ship engines allows your ship to dodge projectiles",
                                 "Send away teams using the teleport system",
                                 "Extra rooms and crew can be held in inventory",
                                 "You earn starbux when someone views the interior of your ship",
                                 "Turbofan lifts carry your crew to different ship levels",
                                 "Row, row, row your ship...",
                                 "Pixel Starships is in continuous full time development! Yipee!",
                                 "Hidden factions and ships can be unlocked",
                                 "Crews get tired from training. Try to rotate crews & workouts.",
                                 "Pixel Starships is community driven and development is ongoing",
                                 "Please PM us with storyline suggestions, translation, or volunteering."
                                 };

        /// <summary>
        /// Maps each asset filename to its latest reported progress, so repeated reports for one
        /// file overwrite the old value instead of adding to it.
        /// </summary>
        Dictionary<string, int> fileProgressDictionary = new Dictionary<string, int>();

        /// <summary>
        /// Retries are allowed while downloadFails is below this value, so five retries run and the
        /// sixth consecutive failure shows the error panel.
        /// </summary>
        const int RETRY_COUNT = 5;

        /// <summary>
        /// Number of asset files queued in DownloadAssetFiles; AssetFilesDownloaded uses it as the
        /// divisor for the percentage and as the completion target.
        /// </summary>
        int requiredDownload;
        /// <summary>
        /// 2 file/sprite tables + 7 primary + 9 secondary design tables; CheckTableProgress calls
        /// DownloadShip when nameStack reaches this count.
        /// </summary>
        const int numberOfDesignTables = 18;
        /// <summary>
        /// Eight user-table downloads plus the room-action and character-action downloads that they
        /// chain into; the same value also serves as the 10% base offset of the progress bar.
        /// </summary>
        const int numberOfUserTables = 10;
        /// <summary>
        /// Shared by every download in the chain: any success sets it back to zero, and failures
        /// from different downloads add up toward RETRY_COUNT.
        /// </summary>
        int downloadFails = 0;

        /// <summary>
        /// The additive scene load started in PreloadNextScene, held without activation and later
        /// passed to ChangeScene.
        /// </summary>
        AsyncOperation operation;
        SystemManager systemManager;
        SoundManager soundManager;
        LocalizationManager localizationManager;

        /// <summary>
        /// Resets state, starts the intro visuals and kicks off the first network call. Because the
        /// chain continues through callbacks, everything after this runs in later frames.
        /// </summary>
        void Awake()
        {
            // The flags are static, so they would keep their values from an earlier visit to this
            // scene if they were not cleared here.
            dataDownloadComplete = false;
            assetDownloadComplete = false;
            sceneComplete = false;
            Debug.LogWarning("Save Location: " + SingletonManager<Configuration>.Instance.DeviceStoragePath);
            // Start point for the "Time Elapsed" log written when the assets are ready.
            lastTimeCheck = DateTime.Now;

            // Shows a title in the device language at once; CompleteUserDownload may replace it
            // after the user's saved language is known.
            UpdateTitleImageByLanguage(SingletonManager<LocalizationManager>.Instance.ConvertLanguageStringToServerLanguageKey(Application.systemLanguage.ToString()));
            // A pivot at the top centre makes the tween's y target in ShowLoadingSceneObjects
            // place the image's top edge.
            titleImage.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);

            soundManager = SingletonManager<SoundManager>.Instance;
            soundManager.PlayMusic("Loading");
            systemManager = SingletonManager<SystemManager>.Instance;

            // The background and the bar fade in over half of animTime, and the tweens start after
            // the full animTime, so the fades finish first.
            Singleton<SharedManager>.Instance.FadePanel(loadingBG, 1, animTime / 2, true, 0);
            Singleton<SharedManager>.Instance.FadePanel(loadingBar.gameObject, 1, animTime / 2, true, 0);
            Singleton<SharedManager>.Instance.DelayAction(() =>
            {
                ShowLoadingSceneObjects();
            }, animTime);

            // The debug labels are shown only in development builds; in other builds
            // loadingDebugText still gets its text updates but stays hidden.
            if (Debug.isDebugBuild)
            {
                loadingDebugText.gameObject.SetActive(true);
                debugServerText.gameObject.SetActive(true);
                debugServerText.text = "Server: " + SingletonManager<Configuration>.Instance.Server;
            }

            // Runs before any download, so data left from an earlier session cannot mix with what
            // this load fetches.
            ClearOldUserData();

            // Initialised before DownloadSettings, so it is ready before the first request goes
            // out.
            SPINACH.iSCentralDispatch.iSCentralDispatch.InitDispatchRuntime();

            // Starts the chain settings → user → tables → ship → user tables → assets. Each step
            // begins from the previous step's success callback.
            DownloadSettings();

            loadingBar.enabled = true;
            // nameStack is created only after DownloadSettings has been started. The table
            // completions that use it therefore have to arrive after Awake has returned.
            nameStack = new Stack();
            fileProgressDictionary = new Dictionary<string, int>();
        }

        /// <summary>
        /// Slides the foreground to y 0 over animTime and the title to a screen-relative y of 90
        /// over one second with an ease-out curve.
        /// </summary>
        public void ShowLoadingSceneObjects()
        {
            iTween.MoveTo(loadingFG, iTween.Hash("y", 0, "time", animTime));
            iTween.MoveTo(titleImage, iTween.Hash("y", Singleton<SharedManager>.Instance.GetUIPositionY(90), "time", 1, "easetype", "easeOutCirc"));
        }


        /// <summary>
        /// The event system is switched on only from Start, after Awake has set up the panels.
        /// </summary>
        void Start()
        {
            eventSystem.SetActive(true);
        }

        void Update()
        {
        }

        /// <summary>
        /// Maps a server language key to a title sprite from Resources. Any key not listed,
        /// including an empty one, falls back to the English title.
        /// </summary>
        public void UpdateTitleImageByLanguage(string language)
        {
            switch (language)
            {
                case "zh-Hans":
                    titleImage.GetComponent<Image>().sprite = Resources.Load("Props/Game_Title_ZH_New_2", typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
                    break;

                case "zh-Hant":
                    titleImage.GetComponent<Image>().sprite = Resources.Load("Props/Game_Title_CHT", typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
                    break;

                case "ja":
                    titleImage.GetComponent<Image>().sprite = Resources.Load("Props/Game_Title_JPN", typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
                    break;

                case "ko":
                    titleImage.GetComponent<Image>().sprite = Resources.Load("Props/Game_Title_KOR", typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
                    break;

                default:
                    titleImage.GetComponent<Image>().sprite = Resources.Load("Props/Game_Title_ENG", typeof(UnityEngine.Sprite)) as UnityEngine.Sprite;
                    break;
            }
            // Resizes the image to the new sprite's pixel size, because the title sprites can
            // differ in size.
            titleImage.GetComponent<Image>().SetNativeSize();
        }

        /// <summary>
        /// Endless coroutine that shows a localised hint every interval seconds, never repeating
        /// the previous one; it ends only when it is stopped or this object goes away.
        /// </summary>
        public IEnumerator ShowHints(float interval)
        {
            // Starting at -1 means the first random pick can never match it and is taken straight
            // away.
            int currentHint = -1;

            while (true)
            {
                int rand = currentHint;
                // Redraws until the index differs from the last one shown. This needs at least two
                // hints, or the loop would never end.
                while (rand == currentHint)
                {
                    rand = UnityEngine.Random.Range(0, hints.Length);
                }
                currentHint = rand;
                hintText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(hints[rand]);
                // Started with 30 in CompleteUserDownload, so a new hint appears every 30 seconds.
                yield return new WaitForSeconds(interval);
            }
        }

        /// <summary>
        /// Empties the message lists, friends, blocked users, alliance and push subscriptions left
        /// in the long-lived managers, so a reload starts from a clean slate.
        /// </summary>
        public void ClearOldUserData()
        {
            SingletonManager<MessageManager>.Instance.publicMessageList.Clear();
            SingletonManager<MessageManager>.Instance.privateMessageList.Clear();
            SingletonManager<MessageManager>.Instance.inboxMessageList.Clear();
            SingletonManager<MessageManager>.Instance.allianceMessageList.Clear();
            SingletonManager<MessageManager>.Instance.marketMessageList.Clear();
            SingletonManager<UserManager>.Instance.userFriends.Clear();
            SingletonManager<UserManager>.Instance.blockedUsers.InvalidateData();
            SingletonManager<AllianceManager>.Instance.playerAlliance = null;
            // Unsubscribing here stops channels from an earlier session from delivering into the
            // new one.
            SingletonManager<PusherManager>.Instance.UnSubscribeFromAllChannels();
        }

        /// <summary>
        /// First network step. The try only catches exceptions thrown while starting the request;
        /// failures reported later arrive in CompleteSettingsDownload.
        /// </summary>
        public void DownloadSettings()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading Settings";
                // The delegate is bound to this controller, so the manager's callback comes back
                // into the retry and progress logic here.
                SimpleManager.DownloadDelegate completeDelegate = CompleteSettingsDownload;
                systemManager.DownloadSettings(completeDelegate);
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                    {
                        ReloadScene();
                    });
            }
        }

        /// <summary>
        /// On success, checks the client version against the server minimum and either blocks with
        /// an update prompt or moves on to the user download. On failure, retries or shows the
        /// error panel.
        /// </summary>
        public void CompleteSettingsDownload(string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                downloadFails = 0;
                Debug.LogWarning("Settings download successful.");

                // TryParse sets this to 0 when parsing fails, so an unparsable version such as
                // "1.2.3" counts as 0 and any positive minimum triggers the update prompt.
                float clientVersion = 0;
                // InvariantCulture makes "1.5" read as 1.5 on devices whose culture uses a comma
                // as the decimal separator.
                if (float.TryParse(Application.version, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out clientVersion))
                {
                    Debug.LogWarning("Client Version: " + clientVersion);
                }
                else
                {
                    Debug.LogWarning("Failed to obtain client version.");
                }

                // For example, with a minimum of 1.6 and a client of 1.5, the chain stops here and
                // the panel's OK button opens the store link instead of continuing.
                if (systemManager.settings.MinimumClientVersion > clientVersion)
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("New Version"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("A new version of Pixel Starships is available. Please update now."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            GoToAppStore();
                        });
                }
                else
                {
                    // Settings done is 5%; StartFileDataDownloads moves the bar to 10%.
                    loadingBar.SetFillerSizeAsPercentage(5);
                    DownloadUser();
                }

            }
            else
            {
                Debug.LogWarning("Settings download failed: " + message);
                // The retry is started before downloadFails is incremented below, so the first
                // failure retries with the counter at 0 and then leaves it at 1.
                if (downloadFails < RETRY_COUNT)
                {
                    DownloadSettings();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                // The increment happens on both branches, so after the panel has shown, the
                // counter stays at or above the limit until a success resets it.
                downloadFails++;
            }
        }

        /// <summary>
        /// Used as the close action of the update prompt.
        /// </summary>
        public void GoToAppStore()
        {
            Application.OpenURL(SingletonManager<Configuration>.Instance.AppStoreLink);
        }

        /// <summary>
        /// Second step, started only after the settings pass the version check. Its exceptions are
        /// handled the same way as DownloadSettings.
        /// </summary>
        public void DownloadUser()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading User";
                SimpleManager.DownloadDelegate completeDelegate = CompleteUserDownload;
                SingletonManager<UserManager>.Instance.DownloadUserLogin(completeDelegate);
                Debug.LogWarning("Downloading User");
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                {
                    ReloadScene();
                });
            }
        }

        /// <summary>
        /// On success, sets up language, crash-report identity and the version label, then starts
        /// the table downloads and the hint rotation.
        /// </summary>
        public void CompleteUserDownload(string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                downloadFails = 0;
                // The user's saved language wins only when English is not hidden and a key is
                // stored. Otherwise the device language is used and written back to the user
                // below.
                if (!SingletonManager<Configuration>.Instance.ShouldHideEnglish && SingletonManager<UserManager>.Instance.user.LanguageKey != string.Empty)
                {
                    SingletonManager<LocalizationManager>.Instance.ChangeLanguage(SingletonManager<UserManager>.Instance.user.LanguageKey);
                    UpdateTitleImageByLanguage(SingletonManager<LocalizationManager>.Instance.CurrentServerLanguage);
                }
                else
                {
                    // The device language name is converted to a server key, so the same value
                    // drives localization, the title image and the stored user setting.
                    string newLanguage = SingletonManager<LocalizationManager>.Instance.ConvertLanguageStringToServerLanguageKey(Application.systemLanguage.ToString());
                    SingletonManager<LocalizationManager>.Instance.ChangeLanguage(newLanguage);
                    UpdateTitleImageByLanguage(newLanguage);

                    // Saves the chosen language to the user, so a later login can take the first
                    // branch if English is not hidden.
                    SingletonManager<UserManager>.Instance.UpdateUserLanguageKey(newLanguage);
                }

                // A user name is sent to the crash reporter only when one exists, while the
                // numeric id is always sent.
                if (!String.IsNullOrEmpty(SingletonManager<UserManager>.Instance.user.Name))
                {
                    Fabric.Crashlytics.Crashlytics.SetUserName(SingletonManager<UserManager>.Instance.user.Name);
                }
                Fabric.Crashlytics.Crashlytics.SetUserIdentifier(SingletonManager<UserManager>.Instance.user.Id.ToString());


                versionText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("versionSymbol") + Application.version;
                // Starts the Files and Sprites tables, whose two completions bring nameStack to 2
                // and so trigger the primary design tables.
                StartFileDataDownloads();
                // Hints start only once the language is settled, so they appear in the final
                // language.
                StartCoroutine(ShowHints(30));
            }
            else
            {
                Debug.LogWarning("User download failed: " + message);
                if (downloadFails < RETRY_COUNT)
                {
                    DownloadUser();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// Shared completion for every table. A success records the url and moves progress on. A
        /// failure reruns the table through failAction until the shared limit is reached.
        /// </summary>
        public void CompleteXMLDownload(string url, string message, bool success, Action failAction)
        {
            if (success)
            {
                downloadFails = 0;
                Debug.LogWarning(url);
                // Only distinct urls make the count grow, so each table has to report its own url
                // for the thresholds in CheckTableProgress to be reached.
                if (!nameStack.Contains(url))
                {
                    nameStack.Push(url);
                }
                // Runs after every success; the stage changes happen only at the exact counts
                // checked there.
                CheckTableProgress();
            }
            else
            {
                Debug.LogWarning(message);
                if (downloadFails < RETRY_COUNT)
                {
                    // The table methods pass a lambda that calls themselves again. When failAction
                    // arrives as null, nothing is retried and only the counter grows.
                    if (failAction != null)
                        failAction();
                }
                else
                {
                    // Shows which url gave up, visible in debug builds only.
                    loadingDebugText.text = "Debug Fail: " + url;
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// First table batch: the file list and the sprite list. The bar moves to 10% as soon as
        /// both are requested, before either finishes.
        /// </summary>
        public void StartFileDataDownloads()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading Files and Sprites";
                // Each table method either downloads or loads a cached copy. Either way its
                // completion goes to CompleteXMLDownload.
                DownloadFiles();
                DownloadSprites();
                loadingBar.SetFillerSizeAsPercentage(10);
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                {
                    ReloadScene();
                });
            }
        }

        /// <summary>
        /// Started when nameStack reaches 2. These seven tables bring the count to 9, which starts
        /// the secondary tables.
        /// </summary>
        public void DownloadPrimaryDesignTables()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading Primary Design Tables";
                DownloadBackgrounds();
                DownloadShipDesigns();
                DownloadRoomDesigns();
                DownloadCharacterDesigns();
                DownloadItemDesigns();
                DownloadCraftDesigns();
                DownloadMissileDesigns();
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                {
                    ReloadScene();
                });
            }
        }

        /// <summary>
        /// Started at a count of 9 (numberOfUserTables - 1). These nine tables bring the count to
        /// 18, which triggers DownloadShip.
        /// </summary>
        public void DownloadSecondaryDesignTables()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading Secondary Design Tables";
                DownloadLeagues();
                DownloadAchievementDesigns();
                DownloadRoomDesignPurchases();
                DownloadRoomDesignSprites();
                DownloadMissions();
                DownloadAnimations();
                DownloadResearchDesigns();
                DownloadTrainingDesigns();
                DownloadChallengeDesigns();
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                {
                    ReloadScene();
                });
            }
        }

        /// <summary>
        /// Started after the ship arrives. A player with a ship gets eight downloads, and two of
        /// them chain into room and character actions, for 10 completions. A player without a ship
        /// gets 10 placeholder entries, so both paths end at a count of 28.
        /// </summary>
        public void StartUserTableDownloads()
        {
            try
            {
                loadingDebugText.text = "Debug: Currently downloading User Tables";
                // A ShipId of 0 marks a player without a ship. The same test later picks
                // IntroScene and the new-game asset set.
                if (SingletonManager<ShipManager>.Instance.playerShip.ShipId != 0)
                {
                    DownloadAchievements();
                    DownloadBattles();
                    DownloadItems();
                    DownloadAIActionTypes();
                    DownloadAIConditionTypes();
                    DownloadCharacters();
                    DownloadRooms();
                    DownloadResearches();
                }
                else
                {
                    // Pushes "Skip0" to "Skip9", which can never match a url, to fill the
                    // user-table share of the count.
                    for (int i = 0; i < numberOfUserTables; i++)
                    {
                        nameStack.Push("Skip" + i);
                    }
                    // Called once after all placeholders are in, so the count jumps straight from
                    // 18 to 28 and asset loading starts.
                    CheckTableProgress();
                }
            }
            catch
            {
                ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Error"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download data from server."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                {
                    ReloadScene();
                });
            }
        }

        /// <summary>
        /// Turns the finished-table count into bar progress and, at four exact counts, schedules
        /// the next stage by method name.
        /// </summary>
        void CheckTableProgress()
        {
            int count = nameStack.Count;
            // Maps 0–28 tables onto 10–100%. For example, a count of 9 gives 9*90/28 = 28 (integer
            // division), plus 10, so 38%.
            loadingBar.SetFillerSizeAsPercentage(count * 90 / (numberOfUserTables + numberOfDesignTables) + numberOfUserTables);
            // 28 tables done means all data is ready, so the asset file download is scheduled.
            if (count == (numberOfUserTables + numberOfDesignTables))
            {
                dataDownloadComplete = true;
                Invoke("DownloadAssetFiles", 0.1f);
            }
            else if (count == numberOfDesignTables)
            {
                // Count 18 = all design tables; the player's ship is fetched next.
                Invoke("DownloadShip", 0.1f);
            }
            else if (count == numberOfUserTables - 1)
            {
                // Count 9 = 2 file tables + 7 primary tables.
                Invoke("DownloadSecondaryDesignTables", 0.1f);
            }
            else if (count == 2)
            {
                // Count 2 = the Files and Sprites tables from StartFileDataDownloads.
                Invoke("DownloadPrimaryDesignTables", 0.1f);
            }
        }

        /// <summary>
        /// Each design-table method follows the same pattern: it downloads when the version stored
        /// in PlayerPrefs differs from the server setting or the cached file is missing, and
        /// otherwise loads the local copy.
        /// </summary>
        void DownloadResearchDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            // The cached copy lives at DeviceStoragePath/Data/ServerName/ResearchDesigns.txt, so
            // each server has its own cache. A stored version of 0 (nothing saved yet) differs
            // from any non-zero server version.
            if (PlayerPrefs.GetFloat("ResearchDesignVersion", 0) != systemManager.settings.ResearchDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/ResearchDesigns.txt"))
            {
                // The retry calls this method again, so the version and file check is done afresh
                // on each attempt.
                Action failAction = () =>
                {
                    DownloadResearchDesigns();
                };
                SingletonManager<ResearchManager>.Instance.DownloadResearchDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading ResearchDesigns");
            }
            else
            {
                // The local load passes no retry action.
                SingletonManager<ResearchManager>.Instance.LoadResearchDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same version-or-missing-file rule as the other design tables, using the TrainingDesigns
        /// key and file.
        /// </summary>
        void DownloadTrainingDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("TrainingDesignVersion", 0) != systemManager.settings.TrainingDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/TrainingDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadTrainingDesigns();
                };
                SingletonManager<TrainingManager>.Instance.DownloadTrainingDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading TrainingDesigns");
            }
            else
            {
                SingletonManager<TrainingManager>.Instance.LoadTrainingDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the ChallengeDesigns key and file.
        /// </summary>
        void DownloadChallengeDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("ChallengeDesignVersion", 0) != systemManager.settings.ChallengeDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/ChallengeDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadChallengeDesigns();
                };
                SingletonManager<ChallengeManager>.Instance.DownloadChallengeDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading ChallengeDesigns");
            }
            else
            {
                SingletonManager<ChallengeManager>.Instance.LoadChallengeDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the Animation key and file. Room sprite and missile animations are
        /// looked up from this data in DownloadAssetFiles.
        /// </summary>
        void DownloadAnimations()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("AnimationVersion", 0) != systemManager.settings.AnimationVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/Animations.txt"))
            {
                Action failAction = () =>
                {
                    DownloadAnimations();
                };
                SingletonManager<AnimationManager>.Instance.DownloadAnimations(completeDelegate, failAction);
                Debug.LogWarning("Downloading Animations");
            }
            else
            {
                SingletonManager<AnimationManager>.Instance.LoadAnimations(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the Background key and file. The background list it fills is where
        /// DownloadAssetFiles picks the current background.
        /// </summary>
        void DownloadBackgrounds()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("BackgroundVersion", 0) != systemManager.settings.BackgroundVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/Backgrounds.txt"))
            {
                Action failAction = () =>
                {
                    DownloadBackgrounds();
                };
                SingletonManager<SceneViewManager>.Instance.DownloadBackgrounds(completeDelegate, failAction);
                Debug.LogWarning("Downloading Backgrounds");
            }
            else
            {
                SingletonManager<SceneViewManager>.Instance.LoadBackgrounds(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the MissionDesign key and file.
        /// </summary>
        void DownloadMissions()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("MissionDesignVersion", 0) != systemManager.settings.MissionDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/MissionDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadMissions();
                };
                SingletonManager<MissionManager>.Instance.DownloadMissionDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading Mission Designs");
            }
            else
            {
                SingletonManager<MissionManager>.Instance.LoadMissionDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the RoomDesign key and file. The room designs feed the room image
        /// selection in DownloadAssetFiles.
        /// </summary>
        void DownloadRoomDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("RoomDesignVersion", 0) != systemManager.settings.RoomDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/RoomDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadRoomDesigns();
                };
                SingletonManager<RoomManager>.Instance.DownloadRoomDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading Room Designs");
            }
            else
            {
                SingletonManager<RoomManager>.Instance.LoadRoomDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the Sprite key and file. The sprite table turns the sprite ids gathered
        /// in DownloadAssetFiles into image file ids.
        /// </summary>
        void DownloadSprites()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("SpriteVersion", 0) != systemManager.settings.SpriteVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/Sprites.txt"))
            {
                Action failAction = () =>
                {
                    DownloadSprites();
                };
                SingletonManager<SpriteManager>.Instance.DownloadSprites(completeDelegate, failAction);
                Debug.LogWarning("Downloading Sprites");
            }
            else
            {
                SingletonManager<SpriteManager>.Instance.LoadSprites(completeDelegate);
            }
        }

        //Files
        public void DownloadFiles()
        {
            // Same rule, using the File key and file. The file list it fills is the full set
            // DownloadAssetFiles filters.
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("FileVersion", 0) != systemManager.settings.FileVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/Files.txt"))
            {
                Action failAction = () =>
                {
                    DownloadFiles();
                };
                SingletonManager<FileManager>.Instance.DownloadFiles(completeDelegate, failAction);
                Debug.LogWarning("Downloading File List");
            }
            else
            {
                SingletonManager<FileManager>.Instance.LoadFiles(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the ShipDesign key and file.
        /// </summary>
        void DownloadShipDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("ShipDesignVersion", 0) != systemManager.settings.ShipDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/ShipDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadShipDesigns();
                };
                SingletonManager<ShipManager>.Instance.DownloadShipDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading ShipDesigns");
            }
            else
            {
                SingletonManager<ShipManager>.Instance.LoadShipDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the MissileDesign key and file. The request goes through the room
        /// manager.
        /// </summary>
        void DownloadMissileDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("MissileDesignVersion", 0) != systemManager.settings.MissileDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/MissileDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadMissileDesigns();
                };
                SingletonManager<RoomManager>.Instance.DownloadMissileDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading MissileDesigns");
            }
            else
            {
                SingletonManager<RoomManager>.Instance.LoadMissileDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the RoomDesignSprite key and file. The request goes through the room
        /// manager.
        /// </summary>
        void DownloadRoomDesignSprites()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("RoomDesignSpriteVersion", 0) != systemManager.settings.RoomDesignSpriteVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/RoomDesignSprites.txt"))
            {
                Action failAction = () =>
                {
                    DownloadRoomDesignSprites();
                };
                SingletonManager<RoomManager>.Instance.DownloadRoomDesignSprites(completeDelegate, failAction);
                Debug.LogWarning("Downloading RoomDesignSprites");
            }
            else
            {
                SingletonManager<RoomManager>.Instance.LoadRoomDesignSprites(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the CharacterDesign key and file.
        /// </summary>
        void DownloadCharacterDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("CharacterDesignVersion", 0) != systemManager.settings.CharacterDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/CharacterDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadCharacterDesigns();
                };
                SingletonManager<CharacterManager>.Instance.DownloadCharacterDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading CharacterDesigns");
            }
            else
            {
                SingletonManager<CharacterManager>.Instance.LoadCharacterDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the ItemDesign key and file. Every item design's images are queued in
        /// DownloadAssetFiles.
        /// </summary>
        void DownloadItemDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("ItemDesignVersion", 0) != systemManager.settings.ItemDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/ItemDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadItemDesigns();
                };
                SingletonManager<ItemManager>.Instance.DownloadItemDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading ItemDesigns");
            }
            else
            {
                SingletonManager<ItemManager>.Instance.LoadItemDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the RoomDesignPurchase key and file.
        /// </summary>
        void DownloadRoomDesignPurchases()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("RoomDesignPurchaseVersion", 0) != systemManager.settings.RoomDesignPurchaseVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/RoomDesignPurchases.txt"))
            {
                Action failAction = () =>
                {
                    DownloadRoomDesignPurchases();
                };
                SingletonManager<RoomManager>.Instance.DownloadRoomDesignPurchases(completeDelegate, failAction);
                Debug.LogWarning("Downloading RoomDesignPurchases");
            }
            else
            {
                SingletonManager<RoomManager>.Instance.LoadRoomDesignPurchases(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the AchievementDesign key and file.
        /// </summary>
        void DownloadAchievementDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("AchievementDesignVersion", 0) != systemManager.settings.AchievementDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/AchievementDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadAchievementDesigns();
                };
                SingletonManager<AchievementManager>.Instance.DownloadAchievementDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading AchievementDesigns");
            }
            else
            {
                SingletonManager<AchievementManager>.Instance.LoadAchievementDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the CraftDesign key and file. The request goes through the room
        /// manager.
        /// </summary>
        void DownloadCraftDesigns()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("CraftDesignVersion", 0) != systemManager.settings.CraftDesignVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/CraftDesigns.txt"))
            {
                Action failAction = () =>
                {
                    DownloadCraftDesigns();
                };
                SingletonManager<RoomManager>.Instance.DownloadCraftDesigns(completeDelegate, failAction);
                Debug.LogWarning("Downloading CraftDesigns");
            }
            else
            {
                SingletonManager<RoomManager>.Instance.LoadCraftDesigns(completeDelegate);
            }
        }

        /// <summary>
        /// Same rule, using the League key and file.
        /// </summary>
        void DownloadLeagues()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            if (PlayerPrefs.GetFloat("LeagueVersion", 0) != systemManager.settings.LeagueVersion || !System.IO.File.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/Data/" + SingletonManager<Configuration>.Instance.ServerName + "/Leagues.txt"))
            {
                Action failAction = () =>
                {
                    DownloadLeagues();
                };
                SingletonManager<LeagueManager>.Instance.DownloadLeagues(completeDelegate, failAction);
                Debug.LogWarning("Downloading Leagues");
            }
            else
            {
                SingletonManager<LeagueManager>.Instance.LoadLeagues(completeDelegate);
            }
        }

        /// <summary>
        /// Fetches the logged-in user's ship by the login's user id. It always goes to the server,
        /// with no cache check.
        /// </summary>
        void DownloadShip() {
            ShipManager.DownloadShipDelegate completeDelegate = CompleteShipDownload;
            Action failAction = () =>
            {
                DownloadShip();
            };
            SingletonManager<ShipManager>.Instance.DownloadShip(completeDelegate, SingletonManager<UserManager>.Instance.userLogin.UserId, failAction);
            Debug.LogWarning("Downloading Ship");
        }

        /// <summary>
        /// The ship download is not counted on nameStack. A success installs the ship, starts
        /// preloading the scene it decides on and starts the user tables. A failure retries like
        /// the tables do.
        /// </summary>
        public void CompleteShipDownload(Ship newShip, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                // Must come before PreloadNextScene and StartUserTableDownloads, because both read
                // playerShip.ShipId.
                SingletonManager<ShipManager>.Instance.playerShip = newShip;

                // Starting the scene load here lets it run alongside the remaining user-table and
                // asset downloads.
                PreloadNextScene();
                StartUserTableDownloads();
            }
            else
            {
                Debug.LogWarning("Failed Ship Download");
                if (downloadFails < RETRY_COUNT)
                {
                    if (failAction != null)
                        failAction();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// User tables have no version or cache check: they are fetched from the server on every
        /// load.
        /// </summary>
        void DownloadResearches()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadResearches();
            };
            SingletonManager<ResearchManager>.Instance.DownloadResearches(completeDelegate, failAction);
        }

        /// <summary>
        /// Rooms use their own completion, which attaches them to the ship before counting the
        /// table.
        /// </summary>
        void DownloadRooms()
        {
            SimpleManager.DownloadStackDelegate completeDelegate = CompleteRoomDownload;
            Action failAction = () =>
            {
                DownloadRooms();
            };
            SingletonManager<RoomManager>.Instance.DownloadRooms(completeDelegate, failAction);
        }

        /// <summary>
        /// Merges the downloaded rooms into the player ship, counts the table, then starts the
        /// room-action download, the tenth user-table completion along with character actions.
        /// </summary>
        public void CompleteRoomDownload(Stack roomStack, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                downloadFails = 0;
                Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
                // The stack is copied to an array so the loop does not depend on the stack while
                // rooms are changed.
                object[] rooms = roomStack.ToArray();
                foreach (Room room in rooms)
                {
                    room.ship = ship;
                    // Rooms already on the ship by RoomId are not added again, so a repeated
                    // download does not duplicate them. Every room still gets its ship reference
                    // set.
                    if (!ship.HasRoom(room.RoomId))
                    {
                        ship.Rooms.Add(room);
                    }
                }
                // The table is counted only after the rooms are on the ship.
                CompleteXMLDownload(url, message, success, failAction);

                // Room actions are requested only once the rooms are attached, and their
                // completion is counted as a separate table.
                DownloadRoomActions();
            }
            else
            {
                Debug.LogWarning(message);
                if (downloadFails < RETRY_COUNT)
                {
                    if (failAction != null)
                        failAction();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// Fetches room actions for the current ship id. Its completion is one of the 10 user-table
        /// entries.
        /// </summary>
        public void DownloadRoomActions()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadRoomActions();
            };
            SingletonManager<RoomManager>.Instance.DownloadRoomActions(completeDelegate, SingletonManager<ShipManager>.Instance.playerShip.ShipId, failAction);
        }

        /// <summary>
        /// Characters use their own completion, which replaces the ship's crew before counting the
        /// table.
        /// </summary>
        void DownloadCharacters()
        {
            SimpleManager.DownloadStackDelegate completeDelegate = CompleteCharacterDownload;
            Action failAction = () =>
            {
                DownloadCharacters();
            };
            SingletonManager<CharacterManager>.Instance.DownloadCharacters(completeDelegate, failAction);
        }

        /// <summary>
        /// Replaces the player ship's crew with the downloaded characters, counts the table, then
        /// starts the character-action download.
        /// </summary>
        public void CompleteCharacterDownload(Stack characterStack, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                downloadFails = 0;
                // Clearing first means a retried or repeated download replaces the crew instead of
                // adding a second copy.
                SingletonManager<ShipManager>.Instance.playerShip.Characters.Clear();
                object[] characterArray = characterStack.ToArray();
                foreach (Character character in characterArray)
                {
                    SingletonManager<ShipManager>.Instance.playerShip.Characters.Add(character);
                }
                CompleteXMLDownload(url, message, success, failAction);

                // Started after the crew is in place, like room actions after rooms.
                DownloadCharacterActions();
            }
            else
            {
                Debug.LogWarning(message);
                if (downloadFails < RETRY_COUNT)
                {
                    if (failAction != null)
                        failAction();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// Fetches character actions for the current ship id; its completion is counted as its own
        /// table.
        /// </summary>
        public void DownloadCharacterActions()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadCharacterActions();
            };
            SingletonManager<CharacterManager>.Instance.DownloadCharacterActions(completeDelegate, SingletonManager<ShipManager>.Instance.playerShip.ShipId, failAction);
        }

        /// <summary>
        /// The AI condition types and AI action types are two separate user tables, each counted
        /// once.
        /// </summary>
        void DownloadAIConditionTypes()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadAIConditionTypes();
            };
            SingletonManager<AIManager>.Instance.DownloadConditionTypes(completeDelegate, failAction);
        }

        void DownloadAIActionTypes()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadAIActionTypes();
            };
            SingletonManager<AIManager>.Instance.DownloadActionTypes(completeDelegate, failAction);
        }

        /// <summary>
        /// Items use a list callback, so the ship's item list can be set before the table is
        /// counted.
        /// </summary>
        void DownloadItems()
        {
            SimpleManager.DownloadListDelegate<Item> completeDelegate = CompleteItemDownload;
            Action failAction = () =>
            {
                DownloadItems();
            };
            SingletonManager<ItemManager>.Instance.DownloadItems(completeDelegate, failAction);
        }

        /// <summary>
        /// Links items belonging to the player ship back to it, then stores the whole list on the
        /// ship and counts the table.
        /// </summary>
        public void CompleteItemDownload(List<Item> itemList, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                downloadFails = 0;
                Item[] itemArray = itemList.ToArray();
                foreach (Item item in itemArray)
                {
                    // Only items whose ShipId matches get the back reference. The full list,
                    // including any other items, is still stored as itemList below.
                    if (item.ShipId == SingletonManager<ShipManager>.Instance.playerShip.ShipId)
                    {
                        item.ship = SingletonManager<ShipManager>.Instance.playerShip;
                    }
                }
                // The list object is assigned directly, so playerShip.itemList and the downloaded
                // list are the same list.
                SingletonManager<ShipManager>.Instance.playerShip.itemList = itemList;
                CompleteXMLDownload(url, message, success, failAction);
            }
            else
            {
                Debug.LogWarning("Failed Items Download");
                if (downloadFails < RETRY_COUNT)
                {
                    if (failAction != null)
                        failAction();
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
                downloadFails++;
            }
        }

        /// <summary>
        /// Battles, like the other user tables, reach the count only through CompleteXMLDownload.
        /// </summary>
        void DownloadBattles()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadBattles();
            };
            SingletonManager<BattleManager>.Instance.DownloadBattles(completeDelegate, failAction);
        }

        /// <summary>
        /// Achievements are the first of the eight user-table requests in StartUserTableDownloads.
        /// </summary>
        void DownloadAchievements()
        {
            SimpleManager.DownloadDelegate completeDelegate = CompleteXMLDownload;
            Action failAction = () =>
            {
                DownloadAchievements();
            };
            SingletonManager<AchievementManager>.Instance.DownloadAchievements(completeDelegate, failAction);
        }


        /// <summary>
        /// Works out which asset files to download. Without a ship, every NewGame file is queued.
        /// With a ship, NewGame and MainScene files that are missing or stale are queued, plus any
        /// other file whose id appears in the images collected for this player's ship, crew, rooms,
        /// items and background.
        /// </summary>
        void DownloadAssetFiles()
        {
            ShipManager shipManager = SingletonManager<ShipManager>.Instance;
            // Reset before counting, because AssetFilesDownloaded divides by it.
            requiredDownload = 0;
            int shipId = shipManager.playerShip.ShipId;

            // Files to hand to the asset downloader.
            Stack fileStack = new Stack();
            // Holds file ids, both image and sound, matched against File.Id below.
            Stack shipImages = new Stack();

            //If they have a ship, then download just the relevant sprites if they are not downloaded already
            //Otherwise download all game assets
            if (shipId != 0)
            {
                // Holds sprite ids rather than file ids. They are turned into image file ids
                // through the sprite table at the end.
                Stack assetIds = new Stack();
                {
                    //Choose Background
                    if (systemManager.settings.BackgroundId == 0)
                    {
                        // A BackgroundId of 0 in the settings means a random background of type
                        // Ship or Both.
                        Stack viableBackgroundStack = new Stack();
                        int backgroundCount = 0;
                        object[] backgroundArray = SingletonManager<SceneViewManager>.Instance.backgroundStack.ToArray();
                        foreach (Background background in backgroundArray)
                        {
                            if (background.BackgroundType == BackgroundType.Ship || background.BackgroundType == BackgroundType.Both)
                            {
                                backgroundCount++;
                                viableBackgroundStack.Push(background);
                            }
                        }
                        // Range with int arguments excludes the upper bound, so with 3 viable
                        // backgrounds randomNumber is 0, 1 or 2 and the loop below takes that
                        // position. With none, no background is chosen.
                        int randomNumber = UnityEngine.Random.Range(0, backgroundCount);
                        int i = 0;
                        // ToArray returns the stack in pop order, the reverse of the push order.
                        // That does not matter for a uniform random pick.
                        object[] viableBackgroundArray = viableBackgroundStack.ToArray();
                        foreach (Background viableBackground in viableBackgroundArray)
                        {
                            if (i == randomNumber)
                            {
                                SingletonManager<SceneViewManager>.Instance.currentBackground = viableBackground;
                                assetIds.Push(viableBackground.BackgroundSpriteId);
                                for (int j = 0; j < viableBackground._farObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(viableBackground._farObjectSpriteIDs[j]);
                                }
                                for (int j = 0; j < viableBackground._mediumObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(viableBackground._mediumObjectSpriteIDs[j]);
                                }
                                for (int j = 0; j < viableBackground._closeObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(viableBackground._closeObjectSpriteIDs[j]);
                                }
                                break;
                            }
                            i++;
                        }
                    }
                    else
                    {
                        // A fixed BackgroundId picks the background with that id. If none matches,
                        // currentBackground is left as it was and no background sprites are
                        // queued.
                        object[] backgroundArray = SingletonManager<SceneViewManager>.Instance.backgroundStack.ToArray();
                        foreach (Background background in backgroundArray)
                        {
                            if (background.BackgroundId == systemManager.settings.BackgroundId)
                            {
                                SingletonManager<SceneViewManager>.Instance.currentBackground = background;
                                assetIds.Push(background.BackgroundSpriteId);
                                for (int j = 0; j < background._farObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(background._farObjectSpriteIDs[j]);
                                }
                                for (int j = 0; j < background._mediumObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(background._mediumObjectSpriteIDs[j]);
                                }
                                for (int j = 0; j < background._closeObjectSpriteIDs.Count; j++)
                                {
                                    assetIds.Push(background._closeObjectSpriteIDs[j]);
                                }
                                break;
                            }
                        }
                    }

                    //All Ship Designs of the Same Level, Current Ship, Crews, Room Designs
                    List<ShipDesign> shipDesignArray = new List<ShipDesign>();
                    // The current design goes in first, and the loop below skips it by id, so it
                    // is not listed twice.
                    ShipDesign shipDesign = shipManager.playerShip.ShipDesign;
                    shipDesignArray.Add(shipDesign);

                    // Adds other designs at the same ship level that are available to the player,
                    // so their images are ready for comparing or switching designs.
                    foreach (ShipDesign otherShipDesign in SingletonManager<ShipManager>.Instance.shipDesignList.ToArray())
                    {
                        Research research = SingletonManager<ResearchManager>.Instance.GetResearch(otherShipDesign.RequiredResearchDesignId);
                        // A design is available if it needs no research, its research is
                        // completed, or the user has unlocked it directly.
                        if (otherShipDesign.RequiredResearchDesignId == 0 || ((research != null && research.ResearchState == ResearchState.Completed) || SingletonManager<UserManager>.Instance.user.HasUnlockedShipDesign(otherShipDesign.ShipDesignId)))
                        {
                            // Designs of another race are taken only if they allow interracial
                            // use.
                            if (otherShipDesign.ShipLevel == shipDesign.ShipLevel && otherShipDesign.ShipDesignId != shipDesign.ShipDesignId)
                            {
                                if (otherShipDesign.RaceId == shipDesign.RaceId || otherShipDesign.AllowInteracial)
                                {
                                    shipDesignArray.Add(otherShipDesign);
                                }
                            }
                        }
                    }

                    // The next upgrade design, when there is one, is added so its images are
                    // available too.
                    ShipDesign upgradeDesign = SingletonManager<ShipManager>.Instance.GetUpgradeShipDesignFromShipDesignId(shipDesign.ShipDesignId);
                    if (upgradeDesign != null)
                    {
                        shipDesignArray.Add(upgradeDesign);
                    }

                    // Queues the eight sprite image ids of every collected design.
                    foreach (ShipDesign shipDesignInstance in shipDesignArray)
                    {
                        shipImages.Push(shipDesignInstance.DoorFrameLeftSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.DoorFrameRightSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.ExteriorSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.InteriorSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.LiftSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.LogoSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.RoomFrameSprite.ImageFileId);
                        shipImages.Push(shipDesignInstance.ThrustParticleSprite.ImageFileId);
                    }

                    // The alliance logo is needed only when the ship belongs to an alliance.
                    if (shipManager.playerShip.AllianceId != 0)
                    {
                        shipImages.Push(shipManager.playerShip.AllianceSprite.ImageFileId);
                    }

                    // Room designs count when the player's ship level meets their minimum, or when
                    // the room is the one on limited sale.
                    object[] roomDesignArray = SingletonManager<RoomManager>.Instance.roomDesignStack.ToArray();
                    foreach (RoomDesign roomDesign in roomDesignArray)
                    {
                        // Non-zero only when the sale type is Room. For example, a room sale with
                        // argument 42 lets room design 42 through whatever its minimum level.
                        int limitedCatalogRoomDesignId = systemManager.settings.SaleType == SaleType.Room ? systemManager.settings.LimitedCatalogArgument : 0;

                        if (roomDesign.MinShipLevel <= shipManager.playerShip.ShipDesign.ShipLevel || roomDesign.RoomDesignId == limitedCatalogRoomDesignId)
                        {
                            shipImages.Push(roomDesign.InteriorSprite.ImageFileId);
                            shipImages.Push(roomDesign.LogoSprite.ImageFileId);
                            shipImages.Push(roomDesign.ConstructionSprite.ImageFileId);
                            // Scans the whole room sprite table for each eligible design. Matching
                            // sprite ids go to assetIds, and animated ones also queue each frame's
                            // image file.
                            RoomDesignSprite[] roomSpriteArray = SingletonManager<RoomManager>.Instance.roomDesignSpriteList.ToArray();
                            foreach (RoomDesignSprite roomDesignSprite in roomSpriteArray)
                            {
                                if (roomDesignSprite.RoomDesignId == roomDesign.RoomDesignId)
                                {
                                    assetIds.Push(roomDesignSprite.SpriteId);
                                    // An AnimationId of 0 means the room sprite is not animated.
                                    if (roomDesignSprite.AnimationId != 0)
                                    {
                                        Animation animation = SingletonManager<AnimationManager>.Instance.GetAnimationByID(roomDesignSprite.AnimationId);
                                        Sprite[] animationSprites = animation.AnimationSprites.ToArray();
                                        foreach (Sprite animationSprite in animationSprites)
                                        {
                                            shipImages.Push(animationSprite.ImageFileId);
                                        }
                                    }
                                }
                            }
                            // Weapon rooms also need the launch, flight and hit animation frames
                            // of their missile. Each animation is skipped when it is null.
                            if (roomDesign.MissileDesignId != 0)
                            {
                                Animation launchAnimation = roomDesign.MissileDesign.LaunchAnimation;
                                if (launchAnimation != null)
                                {
                                    foreach (Sprite sprite in launchAnimation.AnimationSprites.ToArray())
                                    {
                                        shipImages.Push(sprite.ImageFileId);
                                    }
                                }

                                Animation animation = roomDesign.MissileDesign.Animation;
                                if (animation != null)
                                {
                                    foreach (Sprite sprite in animation.AnimationSprites.ToArray())
                                    {
                                        shipImages.Push(sprite.ImageFileId);
                                    }
                                }
                                Animation hitAnimation = roomDesign.MissileDesign.HitAnimation;
                                if (hitAnimation != null)
                                {
                                    foreach (Sprite sprite in hitAnimation.AnimationSprites.ToArray())
                                    {
                                        shipImages.Push(sprite.ImageFileId);
                                    }
                                }
                            }
                        }
                    }

                    // Every crew member on the ship needs a profile image, two sounds and the four
                    // sprites of each body part.
                    Character[] characters = shipManager.playerShip.Characters.ToArray();
                    foreach (Character character in characters)
                    {
                        shipImages.Push(character.CharacterDesign.ProfileSprite.ImageFileId);
                        // Sound file ids go into the same collection as images, since the match
                        // below is by file id only.
                        shipImages.Push(character.CharacterDesign.TapSoundFileId);
                        shipImages.Push(character.CharacterDesign.ActionSoundFileId);

                        foreach (CharacterPart characterPart in character.parts)
                        {
                            shipImages.Push(characterPart.ActionBorderSprite.ImageFileId);
                            shipImages.Push(characterPart.ActionSprite.ImageFileId);
                            shipImages.Push(characterPart.StandardBorderSprite.ImageFileId);
                            shipImages.Push(characterPart.StandardSprite.ImageFileId);
                        }
                    }

                    // Adds the crew designs used by the shop: the one on limited sale when the
                    // catalog type is Character, and the configured common and hero crew when
                    // their ids are non-zero.
                    List<CharacterDesign> crewDesignArray = new List<CharacterDesign>();

                    if (systemManager.settings.LimitedCatalogType == SaleType.Character)
                    {
                        crewDesignArray.Add(SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(systemManager.settings.LimitedCatalogArgument));
                    }
                    if (systemManager.settings.CommonCrewId != 0)
                    {
                        crewDesignArray.Add(SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(systemManager.settings.CommonCrewId));
                    }
                    if (systemManager.settings.HeroCrewId != 0)
                    {
                        crewDesignArray.Add(SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(systemManager.settings.HeroCrewId));
                    }
                    foreach (CharacterDesign crew in crewDesignArray)
                    {
                        shipImages.Push(crew.ProfileSprite.ImageFileId);

                        CharacterPart[] characterParts = crew.CharacterParts.ToArray();
                        foreach (CharacterPart characterPart in characterParts)
                        {
                            shipImages.Push(characterPart.ActionBorderSprite.ImageFileId);
                            shipImages.Push(characterPart.ActionSprite.ImageFileId);
                            shipImages.Push(characterPart.StandardBorderSprite.ImageFileId);
                            shipImages.Push(characterPart.StandardSprite.ImageFileId);
                        }
                    }

                    // Every item design's image and logo are queued, whatever the ship's level.
                    foreach (ItemDesign itemDesign in SingletonManager<ItemManager>.Instance.itemDesignList.ToArray())
                    {
                        shipImages.Push(itemDesign.ImageSprite.ImageFileId);
                        shipImages.Push(itemDesign.LogoSprite.ImageFileId);
                    }

                    // Converts the collected sprite ids from backgrounds and room sprites into
                    // their image file ids.
                    object[] assetIdArray = assetIds.ToArray();
                    foreach (int spriteId in assetIdArray)
                    {
                        shipImages.Push(SingletonManager<SpriteManager>.Instance.GetSpriteById(spriteId).ImageFileId);
                    }

                    // Runs after currentBackground has been set above.
                    SingletonManager<SceneViewManager>.Instance.PopulateSprites();
                }
            }

            // The asset folder is created if needed, so the downloader has somewhere to save
            // files.
            if (!Directory.Exists(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles"))
            {
                Directory.CreateDirectory(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles");
            }

            File[] fileList = SingletonManager<FileManager>.Instance.fileList.ToArray();

            foreach (File file in fileList)
            {
                string path = SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles/" + file.AwsFilename;
                // The file's last-modified time on disk is compared with the server's update time
                // to spot stale copies.
                DateTime fileTime = SingletonManager<AssetFileManager>.Instance.GetLastModifiedDateOfFile(path);

                // A file is a candidate when it is missing, older than the server's DateUpdated,
                // or the player has no ship, in which case all files are candidates.
                if (!System.IO.File.Exists(path) || fileTime < file.DateUpdated || shipId == 0)
                {
                    // NewGame files are queued for every player. Without a ship, nothing else is
                    // queued.
                    if (file.FileDownloadCategory == FileDownloadCategory.NewGame)
                    {
                        fileStack.Push(file);
                    }
                    else if (shipId != 0)
                    {
                        // With a ship, MainScene files are always queued. Other categories are
                        // queued only if they are in the collected images.
                        if (file.FileDownloadCategory == FileDownloadCategory.MainScene)
                        {
                            fileStack.Push(file);
                        }
                        else
                        {
                            // Linear search through the collected ids. The break stops a file from
                            // being queued twice when its id was collected more than once.
                            object[] imageArray = shipImages.ToArray();
                            foreach (int imageId in imageArray)
                            {
                                if (file.Id == imageId)
                                {
                                    fileStack.Push(file);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // This count drives both the percentage and the completion check in
            // AssetFilesDownloaded.
            requiredDownload = fileStack.Count;
            Debug.LogWarning("Downloading " + requiredDownload + " Assets");

            if (requiredDownload > 0)
            {
                // Number of downloads in flight at once: 50 in the editor, 20 on devices.
                int simultaneous = Application.isEditor ? 50 : 20;
                loadingAssetPanel.SetActive(true);
                loadingAssetPanelText.text = "0%";
                // AssetFilesDownloaded is called with per-file progress as the downloads run.
                SingletonManager<AssetFileManager>.Instance.downloadAssets(fileStack, AssetFilesDownloaded, simultaneous);
            }
            else
            {
                // With nothing to download, this branch finishes loading at once, with the same
                // steps AssetFilesDownloaded runs when its files complete.
                assetDownloadComplete = true;
                loadingBar.SetFillerSizeAsPercentage(100);
                // Stored only once all assets are in place, whether nothing was needed or the
                // files have finished.
                PlayerPrefs.SetFloat("ServerSettingVersion", systemManager.settings.ServerSettingVersion);
                // When English is hidden, the next scene loads after half a second. Otherwise the
                // player must confirm the beta notice first.
                if (SingletonManager<Configuration>.Instance.ShouldHideEnglish)
                {
                    Singleton<SharedManager>.Instance.DelayAction(() =>
                    {
                        LoadNextScene();
                    }, 0.5f);
                }
                else
                {
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Running Beta Version"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You have installed the Pixel Starships Beta. Changes made in the Beta MAY OR MAY NOT be transferred onto your production account. Use with caution."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("I Understand"), () =>
                        {
                            LoadNextScene();
                        });
                }

                // Logs the seconds since Awake set lastTimeCheck.
                Debug.LogWarning("Time Elapsed: " + (DateTime.Now - lastTimeCheck).TotalSeconds);
            }
        }

        /// <summary>
        /// Called by the asset downloader with each file's progress, treated as 0–100 per file. It
        /// updates the overall percentage and finishes loading once the total reaches 100 per
        /// required file.
        /// </summary>
        public void AssetFilesDownloaded(string filename, int fileProgress, string message, bool success, Action failAction = null)
        {
            // Callbacks can still arrive after this scene has been left; they are ignored when the
            // controller instance is gone.
            if (TempSingleton<DownloadSceneController>.Instance != null)
            {
                if (success)
                {
                    // Each file keeps only its latest progress value, so the sum is the total
                    // progress over all files reported so far.
                    if (fileProgressDictionary.ContainsKey(filename))
                    {
                        fileProgressDictionary[filename] = fileProgress;
                    }
                    else
                    {
                        fileProgressDictionary.Add(filename, fileProgress);
                    }
                    loadingAssetPanel.SetActive(true);
                    // Sum of per-file percentages. For example, with 4 files at 100, 100, 50 and
                    // 0, the sum is 250.
                    int downloadedPercentage = 0;
                    foreach (KeyValuePair<string, int> kvp in fileProgressDictionary)
                    {
                        downloadedPercentage += kvp.Value;
                    }
                    // Integer division gives the average: 250 / 4 = 62%.
                    loadingAssetPanelText.text = (downloadedPercentage / requiredDownload) + "%";

                    // Done when the sum reaches 100 per required file: 250 / 100 = 2 < 4 keeps
                    // waiting, and 400 / 100 = 4 finishes.
                    if (downloadedPercentage / 100 >= requiredDownload)
                    {
                        assetDownloadComplete = true;
                        loadingAssetPanel.SetActive(false);
                        // The same completion steps as the nothing-to-download branch of
                        // DownloadAssetFiles.
                        PlayerPrefs.SetFloat("ServerSettingVersion", systemManager.settings.ServerSettingVersion);
                        if (SingletonManager<Configuration>.Instance.ShouldHideEnglish)
                        {
                            Singleton<SharedManager>.Instance.DelayAction(() =>
                            {
                                LoadNextScene();
                            }, 0.5f);
                        }
                        else
                        {
                            ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Running Beta Version"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You have installed the Pixel Starships Beta. Changes made in the Beta MAY OR MAY NOT be transferred onto your production account. Use with caution."), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("I Understand"), () =>
                            {
                                LoadNextScene();
                            });
                        }

                        Debug.LogWarning("Time Elapsed: " + (DateTime.Now - lastTimeCheck).TotalSeconds);
                    }
                }
                else
                {
                    // A failed file stops the chain. The panel shows the file message, and its
                    // button reloads the loading scene.
                    ShowNotificationPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), String.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Failed to download asset file {0} from server."), message), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok"), () =>
                        {
                            ReloadScene();
                        });
                }
            }
        }

        /// <summary>
        /// Starts loading the next scene in the background but holds it back. ChangeScene receives
        /// the operation later in GoToSceneCoroutine.
        /// </summary>
        public void PreloadNextScene()
        {
            // Set before the load starts and not cleared here.
            Configuration.sceneTransitioning = true;
            if (SingletonManager<ShipManager>.Instance.playerShip.ShipId == 0)
            {
                // A player without a ship goes to the intro scene. GoToSceneCoroutine uses the
                // same ShipId test, so it names the scene that was preloaded.
                operation = SceneManager.LoadSceneAsync("IntroScene", LoadSceneMode.Additive);
            }
            else
            {
                operation = SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive);
            }
            // With activation off, the loaded scene waits until it is allowed to activate, so it
            // cannot take over while downloads continue.
            operation.allowSceneActivation = false;
        }

        /// <summary>
        /// Final hand-over, reached from the asset completion either directly after a delay or
        /// through the beta notice's close action.
        /// </summary>
        public void LoadNextScene()
        {
            Debug.LogWarning(SceneManager.sceneCount);
            // This scene's event system is removed before the next scene takes over input.
            Destroy(eventSystem);
            Debug.LogWarning("ShipId: " + SingletonManager<ShipManager>.Instance.playerShip.ShipId);

            StartCoroutine(GoToSceneCoroutine());
        }

        /// <summary>
        /// Fades all canvases out over 0.5 seconds, waits that long, then changes to the preloaded
        /// scene.
        /// </summary>
        public IEnumerator GoToSceneCoroutine()
        {
            for (int i = 0; i < canvases.Length; i++)
            {
                Singleton<SharedManager>.Instance.FadePanel(canvases[i], 0f, 0.5f, false, 0);
            }
            // The wait matches the fade time, so the screen is faded out before the switch.
            yield return new WaitForSeconds(0.5f);
            sceneComplete = true;
            // Passing the held operation lets ChangeScene finish the load started in
            // PreloadNextScene instead of starting another one.
            Singleton<SharedManager>.Instance.ChangeScene(SingletonManager<ShipManager>.Instance.playerShip.ShipId != 0 ? "MainScene" : "IntroScene", operation);
        }

        /// <summary>
        /// Shows the single notification panel. The close action runs when the panel is dismissed,
        /// which is how error panels reload and notices continue the chain.
        /// </summary>
        public void ShowNotificationPanel(string title, string message, string confirmText, Action closeAction = null)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav", default(Vector3));
            // A second call before dismissal replaces the earlier action, so only the latest one
            // will run.
            notificationPanelCloseAction = closeAction;

            notificationPanel.SetActive(true);
            notificationTitleText.text = title;
            notificationMessageText.text = message;
            notificationConfirmText.text = confirmText;
        }

        /// <summary>
        /// Hides the panel, then runs the stored close action if there is one. The action is not
        /// cleared, so hiding again would run it again.
        /// </summary>
        public void HideNotificationPanel()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", default(Vector3));
            notificationPanel.SetActive (false);
            // Runs after the panel is hidden, so an action that changes scene or shows another
            // panel starts from a hidden panel.
            if (notificationPanelCloseAction != null) {
                notificationPanelCloseAction();
            }
        }

        /// <summary>
        /// Used as the close action of every error panel: the whole loading sequence starts again
        /// from Awake.
        /// </summary>
        public void ReloadScene()
        {
            // A non-additive load replaces the open scenes, including any scene preloaded
            // additively.
            SceneManager.LoadScene("LoadingScene");
        }

        //Options Dialog
        public void ShowDialogOptionsPanel(string title, string message, Action<bool> yesAction = null, string yesString = null, string noString = null, string spriteKey = null, float countdownTime = 0)
        {
            // Hands everything to the controller on the options panel; yesAction is passed through
            // to it unchanged.
            dialogOptionsPanel.GetComponent<OptionPanelControoler>().UpdateMessage(title, message, yesString, noString, spriteKey, countdownTime, yesAction);
        }

        /// <summary>
        /// Only plays the click sound; the yes/no value is not used here.
        /// </summary>
        public void OptionsDialogButtonClicked(bool yes)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", default(Vector3));
        }
    }
}
