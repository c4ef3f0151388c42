/*
 * Runs the challenge dialog: it shows the current or pending challenge, picks one of the join,
 * match or collect buttons, and drives the whole path from matchmaking to the battle scene. A
 * match is confirmed either by the server's create-battle reply or by a BattleMatched message, and
 * the shared matched flag makes sure only the first of the two continues. The loading chain then
 * runs in a fixed order: battle data, then the attacking ship and its items, then the defending
 * ship and its items, then the set of asset files that are required and stale. Those files are
 * downloaded while a 60-second timeout runs, and download percentages are reported to the server.
 * The server's progress messages move both players' sliders, and once both reach 100 the battle is
 * pushed and the battle scene loads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PixelStarships
{
    /// <summary>
    /// Holds the UI references that the flows below show, hide and fill, plus the counters and
    /// flags those flows share.
    /// </summary>
    public class ChallengeMenuPanel : DialogPanel
    {
        /// <summary>
        /// Shown and hidden as the opposite of matchLoadingDialog: the frame is hidden while a
        /// match search or load is under way and restored on error or cancel.
        /// </summary>
        public GameObject mainMenuFrame;
        public GameObject matchLoadingDialog;
        public Text descriptionText;
        public Text achievementText;
        public Text winParameterText;
        public Text loseParameterText;
        public GameObject achievementPanel;
        public GameObject matchButton;
        public GameObject joinButton;
        public GameObject joinCostIcon;
        public Text joinButtonText;
        public Text joinInfoText;
        public GameObject collectButton;
        /// <summary>
        /// Visible while waiting for an opponent; MatchBattleDownloaded swaps it for progressPanel
        /// once a battle exists.
        /// </summary>
        public GameObject searchPanel;
        public GameObject progressPanel;
        /// <summary>
        /// Player 1 is always the local user and player 2 the opponent, both for the icons and for
        /// the progress values in MatchProgressUpdate.
        /// </summary>
        public Slider player1ProgressSlider;
        public Slider player2ProgressSlider;
        public GameObject player1Icon;
        public GameObject player2Icon;
        public GameObject cancelButton;

        /// <summary>
        /// The challenge the buttons act on; OpenMenu may replace it with the challenge whose
        /// rewards are still waiting to be collected.
        /// </summary>
        private ChallengeDesign currentChallenge;

        /// <summary>
        /// Number of files queued in the current asset download; it is the divisor for the percent
        /// reported in AssetFilesDownloaded.
        /// </summary>
        private int requiredDownload;
        private int filesDownloaded;
        /// <summary>
        /// Set by whichever of MatchComplete or BattleMatched sees the battle first, so the load
        /// chain starts once; it also makes CancelChallengeClicked do nothing after a match.
        /// </summary>
        private bool matched;
        /// <summary>
        /// Set when the battle download first succeeds; later MatchBattleDownloaded calls are
        /// ignored, so the ship chain and timeout start only once.
        /// </summary>
        private bool downloadingAssets;

        public override void OpenMenu()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
            
            // The current challenge is the live one, while collectingChallenge is the design the
            // user is registered in (user.ChallengeDesignId), or null when no design has that id.
            currentChallenge = SingletonManager<ChallengeManager>.Instance.CurrentChallenge;
            ChallengeDesign collectingChallenge = SingletonManager<ChallengeManager>.Instance.GetChallengeDesignById(SingletonManager<UserManager>.Instance.user.ChallengeDesignId);
            int userWins = SingletonManager<UserManager>.Instance.user.ChallengeWins;
            int userLosses = SingletonManager<UserManager>.Instance.user.ChallengeLosses;
            
            if (currentChallenge != null)
            {
                // Rewards come first: collect is shown if the registered challenge is a different
                // design, or the user has reached the win target or used up all lives. Example:
                // scoring argument 5 with 5 wins, or Lives 3 with 3 losses, gives collect.
                if (collectingChallenge != null && (collectingChallenge.ChallengeDesignId != currentChallenge.ChallengeDesignId || userWins >= currentChallenge.ChallengeScoringArgument || userLosses >= currentChallenge.Lives))
                {
                    currentChallenge = collectingChallenge;
                    ShowCollectButton();
                }
                else if (currentChallenge.EndDate > Singleton<SharedManager>.Instance.CurrentTime())
                {
                    // Match is offered only when the user is registered in this challenge and also
                    // last joined it; otherwise a join is needed.
                    if (collectingChallenge != null && collectingChallenge.ChallengeDesignId == currentChallenge.ChallengeDesignId && SingletonManager<UserManager>.Instance.user.LastChallengeDesignId == currentChallenge.ChallengeDesignId)
                    {
                        ShowMatchButton();
                    }
                    else
                    {
                        ShowJoinButton();
                    }
                }
            }
            else if (collectingChallenge != null)
            {
                currentChallenge = collectingChallenge;
                ShowCollectButton();
            }


            if (currentChallenge != null)
            {
                titleText.text = currentChallenge.Name;
                descriptionText.text = currentChallenge.Description;

                // Shown as progress over target. Example: 3 wins in a challenge whose scoring
                // argument is 5 displays 3/5.
                winParameterText.text = String.Format("{0}/{1}", SingletonManager<UserManager>.Instance.user.ChallengeWins, currentChallenge.ChallengeScoringArgument);
                loseParameterText.text = String.Format("{0}/{1}", SingletonManager<UserManager>.Instance.user.ChallengeLosses, currentChallenge.Lives);

                // Takes the first lowest-level achievement whose root matches the challenge's root
                // achievement; with no match the achievement panel is hidden.
                List<AchievementDesign> lowestAchievements = SingletonManager<AchievementManager>.Instance.GetLowestAchievementDesigns();
                AchievementDesign matchedAchievement = null;
                foreach (AchievementDesign lowAchievement in lowestAchievements)
                {
                    if (lowAchievement.RootAchievementDesignId == currentChallenge.RootAchievementDesignId)
                    {
                        matchedAchievement = lowAchievement;
                        break;
                    }
                }

                if (matchedAchievement != null)
                {
                    achievementPanel.SetActive(true);
                    achievementText.text = matchedAchievement.AchievementTitle;
                }
                else
                {
                    achievementPanel.SetActive(false);
                    achievementText.text = string.Empty;
                }
            }
            else
            {
                // No challenge at all: text is blanked and counts show 0/0.
                achievementPanel.SetActive(false);
                titleText.text = string.Empty;
                achievementText.text = string.Empty;
                descriptionText.text = string.Empty;
                winParameterText.text = "0/0";
                loseParameterText.text = "0/0";
            }
        }

        public void ShowJoinButton()
        {
            // This free-entry test must match the one in JoinButtonClicked. Entry is free only
            // when the challenge allows a free first entry and the user's last challenge is a
            // different design.
            if (SingletonManager<UserManager>.Instance.user.LastChallengeDesignId != currentChallenge.ChallengeDesignId && currentChallenge.IsFirstFree)
            {
                joinCostIcon.SetActive(false);
                joinButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("FREE");
                joinInfoText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("First entry free");
            }
            else
            {
                joinCostIcon.SetActive(true);
                joinButtonText.text = currentChallenge.EntryFee.ToString();
                joinInfoText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Entry fee");
            }

            joinButton.SetActive(true);
            collectButton.SetActive(false);
            matchButton.SetActive(false);
        }

        public void ShowMatchButton()
        {
            joinButton.SetActive(false);
            collectButton.SetActive(false);
            matchButton.SetActive(true);
        }

        public void ShowCollectButton()
        {
            joinButton.SetActive(false);
            collectButton.SetActive(true);
            matchButton.SetActive(false);
        }

        public void JoinButtonClicked()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            
            // Credits are checked only on the paid path; if they are short, the insufficient-funds
            // dialog opens and no join request is sent.
            if (SingletonManager<UserManager>.Instance.user.LastChallengeDesignId != currentChallenge.ChallengeDesignId && currentChallenge.IsFirstFree)
            {
                JoinChallenge(true);
            }
            else if (currentChallenge.EntryFee > SingletonManager<UserManager>.Instance.user.Credits)
            {
                uiManager.ShowInsufficientStarbuxDialogue(currentChallenge.EntryFee);
            }
            else
            {
                JoinChallenge(false);
            }
        }

        public void JoinChallenge(bool free)
        {
            // The wait panel stays up until JoinComplete closes it, whatever the outcome.
            uiManager.ShowWaitPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please wait..."));
            
            Action<ServerMessage> completeAction = delegate(ServerMessage error)
            {
                JoinComplete(error, free);
            };

            SingletonManager<ChallengeManager>.Instance.JoinChallenge(currentChallenge.ChallengeDesignId, completeAction);
        }

        public void JoinComplete(ServerMessage error, bool free)
        {
            uiManager.CloseWaitPanel();

            if (error != null)
            {
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message, true);
            }
            else
            {
                // On success both ids are set locally, so a later OpenMenu chooses the match
                // button and a re-join is no longer free.
                SingletonManager<UserManager>.Instance.user.ChallengeDesignId = currentChallenge.ChallengeDesignId;
                SingletonManager<UserManager>.Instance.user.LastChallengeDesignId = currentChallenge.ChallengeDesignId;

                ShowMatchButton();
            }
        }

        public void MatchButtonClicked()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            
            // Switches to the loading dialog in search mode before the request is sent.
            mainMenuFrame.SetActive(false);
            matchLoadingDialog.SetActive(true);
            searchPanel.SetActive(true);
            progressPanel.SetActive(false);

            // Subscribes before the request goes out, so a BattleMatched message that arrives
            // while the request is pending is still caught.
            SingletonManager<MessageManager>.Instance.newMessageDelegate += BattleMatched;
            
            Action<ServerMessage> completeAction = delegate(ServerMessage error)
            {
                MatchComplete(error);
            };

            SingletonManager<ChallengeManager>.Instance.CreateChallengeBattle(currentChallenge.ChallengeDesignId, completeAction);
        }

        /// <summary>
        /// Two outcomes on success: if the reply already set currentBattle, the match is handled
        /// here; if not, nothing happens here and the BattleMatched subscription stays active to
        /// wait for the message. On error the menu is restored and the listener removed.
        /// </summary>
        public void MatchComplete(ServerMessage error)
        {
            if (error == null)
            {
                if (SingletonManager<BattleManager>.Instance.currentBattle != null)
                {
                    // Setting matched here makes a later BattleMatched message a no-op.
                    matched = true;
                    
                    SingletonManager<MessageManager>.Instance.newMessageDelegate -= BattleMatched;
                    SingletonManager<PusherManager>.Instance.SubscribeToChannel("battle-" + SingletonManager<BattleManager>.Instance.currentBattle.BattleId, "message");
                    Debug.LogWarning("Challenge Battle Matched: " + SingletonManager<BattleManager>.Instance.currentBattle.BattleId);
                    
                    // The battle data is already present, so the download callback is called
                    // directly with success true and empty url and message.
                    MatchBattleDownloaded(string.Empty, string.Empty, true);
                }
            }
            else
            {
                mainMenuFrame.SetActive(true);
                matchLoadingDialog.SetActive(false);
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= BattleMatched;
                
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message, true);
            }
        }

        public void BattleMatched(Message message)
        {
            // Only the first BattleMatched message counts; the listener is also removed right away
            // so later messages are not handled.
            if (message.ActivityType == ActivityType.BattleMatched && !matched)
            {
                matched = true;
                
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= BattleMatched;

                // The activity argument must be the numeric battle id; int.Parse throws on
                // anything else.
                int battleId = int.Parse(message.ActivityArgument);

                SingletonManager<PusherManager>.Instance.SubscribeToChannel("battle-" + battleId, "message");

                SimpleManager.DownloadDelegate completeAction = MatchBattleDownloaded;
                // MatchBattleDownloaded reads BattleManager.currentBattle, so this download must
                // leave it filled in before the callback succeeds.
                SingletonManager<BattleManager>.Instance.GetBattle(battleId, completeAction);
                Debug.LogWarning("Challenge Battle Matched: " +  battleId);


            }
        }

        /// <summary>
        /// Starts loading on the first successful call. A failed download shows the message and
        /// goes to the loading scene once the popup is dismissed.
        /// </summary>
        public void MatchBattleDownloaded(string url, string message, bool success, Action failAction = null)
        {
            if (!downloadingAssets)
            {
                if (success)
                {
                    // Listens for progress broadcasts before any loading begins, so no update is
                    // missed.
                    SingletonManager<MessageManager>.Instance.newMessageDelegate += MatchProgressUpdate;
                    Debug.LogWarning("Challenge Battle Downloaded");
                    downloadingAssets = true;
                
                    SingletonManager<SoundManager>.Instance.PlaySound("found.ogg");
                    player1ProgressSlider.value = 0;
                    player2ProgressSlider.value = 0;

                    Singleton<SharedManager>.Instance.SetImageWithUnitySprite(player1Icon, SingletonManager<UserManager>.Instance.user.IconSprite);
       
        
                    // The opponent icon comes from whichever battle side is not the local user.
                    if (SingletonManager<UserManager>.Instance.user.Id == SingletonManager<BattleManager>.Instance.currentBattle.AttackingUser.Id)
                    {
                        Singleton<SharedManager>.Instance.SetImageWithUnitySprite(player2Icon, SingletonManager<BattleManager>.Instance.currentBattle.DefendingUser.IconSprite);
                    }
                    else
                    {
                        Singleton<SharedManager>.Instance.SetImageWithUnitySprite(player2Icon, SingletonManager<BattleManager>.Instance.currentBattle.AttackingUser.IconSprite);
                    }

                    // Starts the chain attacking ship, its items, defending ship, its items, then
                    // file collection; each step starts the next from its callback.
                    AttackingShipLoaded(SingletonManager<BattleManager>.Instance.currentBattle.AttackingShip);

                    searchPanel.SetActive(false);
                    progressPanel.SetActive(true);

                    // Started by name so MatchProgressComplete can stop it with StopCoroutine
                    // using the same string.
                    StartCoroutine("DownloadTimeLimiter");
                }
                else
                {
                    Action completeAction = delegate
                    {
                        gameManager.GoToScene("LoadingScene");
                    };
                
                    uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), message, true, completeAction);
                }
            }
        }

        /// <summary>
        /// Makes the ship the battle's attacker, points every room back at it and arranges room
        /// actions before characters are set up. The collections are iterated through ToArray
        /// snapshots.
        /// </summary>
        public void AttackingShipLoaded(Ship ship)
        {
            SingletonManager<BattleManager>.Instance.attackingShip = ship;
            foreach (Room room in ship.Rooms.ToArray())
            {
                room.ship = ship;
            }

            ship.ArrangeRoomActions();
            
            
            foreach (Character character in ship.Characters.ToArray())
            {
                character.InitializeCharacter();
            }
		
            SimpleManager.DownloadListDelegate<Item> completeAction = AttackingShipItemsLoaded;
            // Items are read from the battle's AttackingShipXml with an empty url argument. The
            // callback continues only on success; on failure the chain stops and only the timeout
            // ends the wait.
            SingletonManager<ItemManager>.Instance.ReadItems(string.Empty, completeAction, SingletonManager<BattleManager>.Instance.currentBattle.AttackingShipXml, "Item");
        }

        public void AttackingShipItemsLoaded(List<Item> itemList, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                SingletonManager<BattleManager>.Instance.attackingShip.itemList = itemList;
                
                DefendingShipLoaded(SingletonManager<BattleManager>.Instance.currentBattle.DefendingShip);
            }
        }

        public void DefendingShipLoaded(Ship ship)
        {
            // Same setup as AttackingShipLoaded, applied to the defender.
            SingletonManager<BattleManager>.Instance.defendingShip = ship;
            foreach (Room room in ship.Rooms.ToArray())
            {
                room.ship = ship;
            }

            ship.ArrangeRoomActions();

            foreach (Character character in ship.Characters.ToArray())
            {
                character.InitializeCharacter();
            }
		
            SimpleManager.DownloadListDelegate<Item> completeAction = DefendingShipItemsLoaded;

            SingletonManager<ItemManager>.Instance.ReadItems(string.Empty, completeAction, SingletonManager<BattleManager>.Instance.currentBattle.DefendingShipXml, "Item");
        }

        public void DefendingShipItemsLoaded(List<Item> itemList, string url, string message, bool success, Action failAction = null)
        {
            if (success)
            {
                // Index 0 is the attacker and index 1 the defender; the just-loaded items belong
                // to index 1.
                Ship[] shipArray = new Ship[2]
                {
                    SingletonManager<BattleManager>.Instance.attackingShip,
                    SingletonManager<BattleManager>.Instance.defendingShip
                };

                shipArray[1].itemList = itemList;
                
                //Add all missing files to the stacks
                Stack requiredSpriteStack = new Stack();
                // requiredSpriteStack collects sprite ids that are turned into image file ids
                // later, requiredStack collects file ids (images and sounds), and missingStack
                // collects File entries to download. Duplicates are harmless because files are
                // matched by membership.
                Stack requiredStack = new Stack();
                Stack missingStack = new Stack();

                foreach (Ship s in shipArray)
                {
                    requiredStack.Push(s.ShipDesign.DoorFrameLeftSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.DoorFrameRightSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.ExteriorSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.InteriorSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.LiftSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.LogoSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.RoomFrameSprite.ImageFileId);
                    requiredStack.Push(s.ShipDesign.ThrustParticleSprite.ImageFileId);

                    // An alliance sprite is needed only when the ship has a non-zero alliance id.
                    if (s.AllianceId != 0)
                    {
                        requiredSpriteStack.Push(s.AllianceSpriteId);
                    }

                    foreach (Room room in s.Rooms.ToArray())
                    {
                        RoomDesign roomDesign = SingletonManager<RoomManager>.Instance.GetRoomDesignByID(room.RoomDesignId);
                        // Room sprites are added only when the design lookup returns the id that
                        // was asked for.
                        if (room.RoomDesignId == roomDesign.RoomDesignId)
                        {
                            requiredSpriteStack.Push(roomDesign.ImageSpriteId);
                            requiredSpriteStack.Push(roomDesign.LogoSpriteId);
                            requiredSpriteStack.Push(roomDesign.ConstructionSpriteId);
                            
                            // Scans the full sprite list for entries of this room design; entries
                            // that have an animation also add every frame's image file.
                            foreach (RoomDesignSprite roomDesignSprite in SingletonManager<RoomManager>.Instance.roomDesignSpriteList.ToArray())
                            {
                                if (roomDesignSprite.RoomDesignId == roomDesign.RoomDesignId)
                                {
                                    requiredSpriteStack.Push(roomDesignSprite.SpriteId);
                                    
                                    if (roomDesignSprite.AnimationId != 0)
                                    {
                                        Animation animation = SingletonManager<AnimationManager>.Instance.GetAnimationByID(roomDesignSprite.AnimationId);
                                        foreach (Sprite animationSprite in animation.AnimationSprites.ToArray())
                                        {
                                            requiredStack.Push(animationSprite.ImageFileId);
                                        }
                                    }
                                }
                            }

                            // Rooms with a missile design add the frames of the launch, flight and
                            // hit animations; any of the three may be missing.
                            if (roomDesign.MissileDesignId != 0)
                            {
                                var launchAnimation = roomDesign.MissileDesign.LaunchAnimation;
                                if (launchAnimation != null)
                                {
                                    foreach (Sprite launchAnimationSprite in launchAnimation.AnimationSprites.ToArray())
                                    {
                                        requiredStack.Push(launchAnimationSprite.ImageFileId);
                                    }
                                }

                                var missileAnimation = roomDesign.MissileDesign.Animation;
                                if (missileAnimation != null)
                                {
                                    foreach (Sprite missileAnimationSprite in missileAnimation.AnimationSprites.ToArray())
                                    {
                                        requiredStack.Push(missileAnimationSprite.ImageFileId);
                                    }
                                }

                                var hitAnimation = roomDesign.MissileDesign.HitAnimation;
                                if (hitAnimation != null)
                                {
                                    foreach (Sprite hitAnimationSprite in hitAnimation.AnimationSprites.ToArray())
                                    {
                                        requiredStack.Push(hitAnimationSprite.ImageFileId);
                                    }
                                }
                            }
                        }
                    }

                    // Each character adds its profile sprite, its tap and action sound files, and
                    // four sprites for every body part.
                    foreach (Character character in s.Characters.ToArray())
                    {
                        requiredSpriteStack.Push(character.CharacterDesign.ProfileSpriteId);
                        requiredStack.Push(character.CharacterDesign.TapSoundFileId);
                        requiredStack.Push(character.CharacterDesign.ActionSoundFileId);
                        foreach (CharacterPart characterPart in character.parts)
                        {
                            requiredStack.Push(characterPart.ActionBorderSprite.ImageFileId);
                            requiredStack.Push(characterPart.ActionSprite.ImageFileId);
                            requiredStack.Push(characterPart.StandardBorderSprite.ImageFileId);
                            requiredStack.Push(characterPart.StandardSprite.ImageFileId);
                        }
                    }
                }
                
                // A battle with a station adds that station design's exterior image.
                if (SingletonManager<BattleManager>.Instance.currentBattle.StationShipDesignId != 0)
                {
                    ShipDesign homeBaseShipDesign = SingletonManager<ShipManager>.Instance.GetShipDesignById(SingletonManager<BattleManager>.Instance.currentBattle.StationShipDesignId);
                    requiredStack.Push(homeBaseShipDesign.ExteriorSprite.ImageFileId);
                }

                // Resolves the collected sprite ids into image file ids, so from here on
                // requiredStack holds only file ids.
                foreach (int spriteId in requiredSpriteStack.ToArray())
                {
                    requiredStack.Push(SingletonManager<SpriteManager>.Instance.GetSpriteById(spriteId).ImageFileId);
                }

                // A file is stale if it is not on the device or its local modification time is
                // older than DateUpdated. Stale BattleScene files are always queued; other stale
                // files are queued only when their id is required. Example: stale file 42 that is
                // neither BattleScene nor required is skipped.
                foreach (File f in SingletonManager<FileManager>.Instance.fileList.ToArray())
                {
                    string filePath = SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles/" + f.AwsFilename;
                    DateTime lastModifiedDate = SingletonManager<AssetFileManager>.Instance.GetLastModifiedDateOfFile(filePath);
                    if (!System.IO.File.Exists(filePath) || lastModifiedDate < f.DateUpdated)
                    {
                        if (f.FileDownloadCategory == FileDownloadCategory.BattleScene)
                        {
                            missingStack.Push(f);
                        }
                        else
                        {
                            // Linear scan of the required ids, stopping at the first hit so each
                            // file is queued at most once.
                            foreach (int requiredFileId in requiredStack.ToArray())
                            {
                                if (f.Id == requiredFileId)
                                {
                                    missingStack.Push(f);
                                    break;
                                }
                            }
                        }
                    }
                }

               
                // Called only when nothing needs downloading, so the server is still told this
                // client reached 100 percent.
                SimpleManager.GenericDelegate finishDel = ForceCompleteFileDownload;
                
                this.DownloadAssetFiles(missingStack, finishDel);
            }
        }

        public IEnumerator DownloadTimeLimiter()
        {
            // Counts down 60 waits of one second each, measured in scaled game time.
            // MatchProgressComplete stops the coroutine before it ends when loading finishes in
            // time.
            int timer = 60;

            while (timer > 0)
            {
                yield return new WaitForSeconds(1);
                timer--;
            }

            if (timer <= 0)
            {
                // On timeout it cancels loading on the server, stops listening for progress and
                // leaves the battle channel, then closes the menu once the popup is dismissed.
                SingletonManager<ChallengeManager>.Instance.CancelChallengeLoading(SingletonManager<BattleManager>.Instance.currentBattle.BattleId);
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= MatchProgressUpdate;
                SingletonManager<PusherManager>.Instance.UnsubscribeFromChannel("battle-" + SingletonManager<BattleManager>.Instance.currentBattle.BattleId);

                Action completeAction = delegate
                {
                    CloseMenu();
                };
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Session timed out. Please try again."), true, completeAction);
            }
        }

        public void DownloadAssetFiles(Stack requiredStack, SimpleManager.GenericDelegate finishDel)
        {
            Debug.LogWarning("Downloading challenge match assets");

            // The counters are reset for each download, and the stack count is used as the total
            // before the stack is handed over.
            requiredDownload = requiredStack.Count;
            filesDownloaded = 0;

            if (requiredDownload > 0)
            {
                AssetFileManager.DownloadAssetsDelegate del = this.AssetFilesDownloaded;

                // Each file's progress is reported to AssetFilesDownloaded; the 10 is passed
                // through as given.
                SingletonManager<AssetFileManager>.Instance.downloadAssets(requiredStack, del, 10);
            }
            else if (finishDel != null)
            {
                finishDel();
            }
        }

        public void AssetFilesDownloaded(string filename, int fileProgress, string message, bool success, Action failAction = null)
        {
            // Only a callback with file progress of at least 100 counts as a finished file.
            if (fileProgress >= 100)
            {
                filesDownloaded++;

                // Reports at every tenth of the total and at the end. Example: 25 files give a
                // step of 25/10 = 2, so reports go out at 2, 4 … 24 and 25 files, as 8, 16 … 96
                // and 100 percent. With fewer than 10 files, Math.Max makes the step 1, so every
                // file is reported.
                int percent = filesDownloaded * 100 / requiredDownload;

                if (filesDownloaded >= requiredDownload || filesDownloaded % Math.Max(1, requiredDownload / 10) == 0)
                {
					SingletonManager<ChallengeManager>.Instance.UpdateChallengeLoading(SingletonManager<BattleManager>.Instance.currentBattle.BattleId, percent);
				}
            }
        }

        public void ForceCompleteFileDownload()
        {
            SingletonManager<ChallengeManager>.Instance.UpdateChallengeLoading(SingletonManager<BattleManager>.Instance.currentBattle.BattleId, 100);
        }

        public void MatchProgressUpdate(Message message)
        {
            if (message.ActivityType == ActivityType.BattleLoadProgress)
            {
                // The argument is expected as "id:progress|id:progress", and the code treats the
                // first pair as the attacker's. Example: "12:40|34:80" with the local user
                // attacking sets player 1 to 40 and player 2 to 80.
                string[] progressArgs = message.ActivityArgument.Split('|');
                
                int user1Id = int.Parse(progressArgs[0].Split(':')[0]);
                int user1Progress = int.Parse(progressArgs[0].Split(':')[1]);
                
                int user2Id = int.Parse(progressArgs[1].Split(':')[0]);
                int user2Progress = int.Parse(progressArgs[1].Split(':')[1]);

                if (SingletonManager<UserManager>.Instance.user.Id == SingletonManager<BattleManager>.Instance.currentBattle.AttackingUser.Id)
                {
                    // iTween animates each slider over half a second, calling the update methods
                    // below by name with each step's value.
                    iTween.ValueTo(this.gameObject, iTween.Hash("from", player1ProgressSlider.value, "to", user1Progress, "time", 0.5f, "onupdate", "UpdatePlayer1ProgressSlider", "onupdatetarget", this.gameObject));
                    iTween.ValueTo(this.gameObject, iTween.Hash("from", player2ProgressSlider.value, "to", user2Progress, "time", 0.5f, "onupdate", "UpdatePlayer2ProgressSlider", "onupdatetarget", this.gameObject));
                }
                else
                {
                    iTween.ValueTo(this.gameObject, iTween.Hash("from", player1ProgressSlider.value, "to", user2Progress, "time", 0.5f, "onupdate", "UpdatePlayer1ProgressSlider", "onupdatetarget", this.gameObject));
                    iTween.ValueTo(this.gameObject, iTween.Hash("from", player2ProgressSlider.value, "to", user1Progress, "time", 0.5f, "onupdate", "UpdatePlayer2ProgressSlider", "onupdatetarget", this.gameObject));
                }

                // When both sides reach 100, completion is delayed by the same half second so the
                // slider tweens can finish first.
                if (user1Progress >= 100 && user2Progress >= 100)
                {
                    this.Invoke("MatchProgressComplete", 0.5f);
                }
            }
        }

        /// <summary>
        /// iTween calls these methods by name as its onupdate targets, so renaming them breaks the
        /// slider animation.
        /// </summary>
        public void UpdatePlayer1ProgressSlider(int progress)
        {
            player1ProgressSlider.value = progress;
        }

        public void UpdatePlayer2ProgressSlider(int progress)
        {
            player2ProgressSlider.value = progress;
        }

        public void MatchProgressComplete()
        {
            // Stops the timeout first so it cannot cancel a battle that has already loaded.
            StopCoroutine("DownloadTimeLimiter");
		
            SingletonManager<MessageManager>.Instance.newMessageDelegate -= MatchProgressUpdate;


            // The battle is pushed onto the battle stack before the scene change.
            SingletonManager<BattleManager>.Instance.battleStack.Push(SingletonManager<BattleManager>.Instance.currentBattle);
            uiManager.GoToScene("BattleScene");
        }

        public void CollectButtonClicked()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");

            // The challenge is handed to the reward scene through a static field before the local
            // user's challenge state is cleared.
            RewardCollectionSceneController.currentChallenge = currentChallenge;

            User u = SingletonManager<UserManager>.Instance.user;
            // The finished challenge becomes the last one, and registration, wins and losses are
            // reset, so the next OpenMenu no longer offers collect for it.
            u.LastChallengeDesignId = u.ChallengeDesignId;
            u.ChallengeDesignId = 0;
            u.ChallengeWins = 0;
            u.ChallengeLosses = 0;

            Action completeAction = delegate
            {
                uiManager.GoToScene("RewardCollectionScene");
            };
            
            // The reward scene loads only after its asset category has downloaded.
            uiManager.StartDownloadAssets(null, completeAction, FileDownloadCategory.ScratchyScene, true);
        }

        public override void DestroyMenu()
        {
            // Destroys the whole GameObject, not just this component.
            Destroy(gameObject);
        }

        public void CancelChallengeClicked()
        {
            // Cancelling is possible only before a battle is matched. The button is disabled while
            // the request is pending so a second request cannot go out; CancelComplete turns it
            // back on whatever the result.
            if (!matched)
            {
                cancelButton.GetComponent<Button>().interactable = false;
                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                
                Action<ServerMessage> completeAction = delegate(ServerMessage error)
                {
                    CancelComplete(error);
                };

                SingletonManager<ChallengeManager>.Instance.CancelChallenge(currentChallenge.ChallengeDesignId, completeAction);
            }
        }

        public void CancelComplete(ServerMessage error)
        {
            // On success the search view closes and the match listener is dropped; on error the
            // search view stays open and only the message is shown.
            if (error == null)
            {
                matchLoadingDialog.SetActive(false);
                mainMenuFrame.SetActive(true);
                SingletonManager<MessageManager>.Instance.newMessageDelegate -= BattleMatched;
            }
            else
            {
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message, true);
            }

            cancelButton.GetComponent<Button>().interactable = true;
        }
    }
}
