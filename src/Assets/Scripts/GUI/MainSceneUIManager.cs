/*
 * Animates crews into the inventory and keeps the inventory list sorted. Opens crew, gym and room
 * menus, runs crew and room upgrades, buys and rushes ship upgrades, and shows popups. When an
 * upgrade costs more than the ship holds, an options panel offers to buy the missing amount with
 * Starbux through ConvertStarbuxToResource, and its callback starts the upgrade. Otherwise the
 * upgrade starts directly. The menu openers copy selectedObject into selectedCharacter or
 * selectedRoom before deselecting, and the upgrade methods read those fields, so a menu must be
 * opened before its upgrade runs. Several failure and completion paths reload LoadingScene.
 */
namespace PixelStarships
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Main screen Unity UI manager
    /// </summary>
    public partial class MainSceneUIManager : TempSingleton<MainSceneUIManager>
    {
        /// <summary>
        /// Flies a crew from where it is on screen to the target's rect centre. It moves the crew
        /// onto the UI canvas, then on the next frame starts two iTweens: one scales it down to
        /// minScale with easeInOutBack, and one moves it with easeInOutCirc. The move tween calls
        /// AnimateCrewComplete on this object when it finishes.
        /// </summary>
        public IEnumerator AnimateCrewToInventory(GameObject target, CharacterEntity characterEntity, float time, float minScale, float maxScale)
        {
            // The start position is the crew's world position minus the focus camera's position.
            // It is applied after the crew is reparented onto the UI canvas.
            var startPosition = characterEntity.transform.position - gameManager.focusCamera.transform.position;
            
            characterEntity.transform.SetParent(gameManager.uiCanvas.transform, true);
            characterEntity.transform.localScale = Vector3.one;
            characterEntity.transform.position = startPosition;
            // Z is zeroed so the crew lies flat on the canvas plane before the tweens start.
            characterEntity.transform.localPosition = new Vector3(characterEntity.transform.localPosition.x, characterEntity.transform.localPosition.y, 0);

            yield return null;

            iTween.ScaleTo(characterEntity.gameObject, iTween.Hash("scale", new Vector3(minScale, minScale, 1), "easeType", "easeInOutBack", "time", time));
            // The destination is the target's rect centre, converted to world space with
            // TransformPoint so it matches the world-space position that MoveTo animates.
            iTween.MoveTo(characterEntity.gameObject, iTween.Hash("position", target.transform.TransformPoint(target.GetComponent<RectTransform>().rect.center), "time", time, "easeType", "easeInOutCirc", "oncomplete", "AnimateCrewComplete", "oncompleteparams", characterEntity, "oncompletetarget", gameObject));
        }

        /// <summary>
        /// Ends the inventory flight: the crew goes into inventoryCharacterList at scale one, and
        /// then the list is re-sorted so it takes its sorted place.
        /// </summary>
        public void AnimateCrewComplete(CharacterEntity characterEntity)
        {
            characterEntity.transform.SetParent(inventoryCharacterList.transform, false);
            characterEntity.transform.localScale = Vector3.one;
            SortCrewList();
            UpdateInventories();
        }
        
        /// <summary>
        /// Moves to the next sort mode, labels the button with the localized name of the new mode,
        /// and re-sorts.
        /// </summary>
        public void NextSortCrew()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            CurrentSort ++;
            characterSortText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(CurrentSort.ToString());
            SortCrewList();
        }

        /// <summary>
        /// Rebuilds the inventory order. It collects room-less crews owned by this ship and sorts
        /// them ascending by the current mode when there are at least two. Then it appends them to
        /// inventoryCharacterList one by one, so their sibling order follows the sort. Example:
        /// levels 5, 2, 9 end up as 2, 5, 9. List.Sort is not stable, so crews with equal values
        /// may swap places.
        /// </summary>
        public void SortCrewList()
        {
            var charList = new List<CharacterEntity>();
            foreach (var characterEntity in gameManager.playerShipEntity.characterEntities.ToArray())
            {
                if (characterEntity.Character.RoomId == 0 &&
                    characterEntity.Character.OwnerShipId == gameManager.playerShipEntity.ship.ShipId)
                {
                    charList.Add(characterEntity);
                    // Parking each crew under CharacterManager empties the list first. Because
                    // SetParent appends a child as the last sibling, adding the crews back in the
                    // loop below gives the sorted order.
                    characterEntity.transform.SetParent(SingletonManager<CharacterManager>.Instance.transform, false);
                }
            }

            if (charList.Count > 1)
            {
                switch (CurrentSort)
                {
                    case SortType.LVL:
                        charList.Sort((x, y) => x.Character.Level.CompareTo(y.Character.Level));
                        Debug.LogWarning("Sorting by LVL");
                        break;
                    case SortType.HP:
                        charList.Sort((x, y) => x.Character.currentStats.HP.CompareTo(y.Character.currentStats.HP));
                        break;
                    case SortType.ATK:
                        charList.Sort((x, y) => x.Character.currentStats.ATK.CompareTo(y.Character.currentStats.ATK));
                        break;
                    case SortType.RPR:
                        charList.Sort((x, y) => x.Character.currentStats.RPR.CompareTo(y.Character.currentStats.RPR));
                        break;
                    case SortType.ABL:
                        charList.Sort((x, y) => x.Character.currentStats.ABL.CompareTo(y.Character.currentStats.ABL));
                        break;
                    case SortType.STA:
                        charList.Sort((x, y) => x.Character.currentStats.STA.CompareTo(y.Character.currentStats.STA));
                        break;
                    case SortType.PLT:
                        charList.Sort((x, y) => x.Character.currentStats.PLT.CompareTo(y.Character.currentStats.PLT));
                        break;
                    case SortType.SHL:
                        charList.Sort((x, y) => x.Character.currentStats.SHL.CompareTo(y.Character.currentStats.SHL));
                        break;
                    case SortType.ENG:
                        charList.Sort((x, y) => x.Character.currentStats.ENG.CompareTo(y.Character.currentStats.ENG));
                        break;
                    case SortType.WPN:
                        charList.Sort((x, y) => x.Character.currentStats.WPN.CompareTo(y.Character.currentStats.WPN));
                        break;
                }
            }
            

            // Every crew also gets the current sort mode and refreshes its UI, so the displayed
            // stat matches the sort.
            foreach (CharacterEntity characterEntity in charList)
            {
                characterEntity.gameObject.transform.SetParent(inventoryCharacterList.transform, false);
                characterEntity.sortType = CurrentSort;
                characterEntity.UpdateUI();
            }
        }

        /// <summary>
        /// Opens the character profile menu.
        /// </summary>
        public void OpenCharacterProfileMenu()
        {
            // Opens the crew profile for the selected crew. selectedCharacter is copied from
            // selectedObject before DeselectCrew clears the selection, and the upgrade methods
            // later rely on it.
            MainSceneController.subMenuOpened = true;
            var profileMenu = Instantiate(Resources.Load("MenuPrefabs/CharacterMenuPanel"), menuPanel.transform) as GameObject;
            profileMenu.SetActive(true);
            selectedCharacter = selectedObject.GetComponent<CharacterEntity>();
            profileMenu.GetComponent<CharacterMenuPanel>().selectedCrew = selectedObject;
            profileMenu.GetComponent<CharacterMenuPanel>().OpenMenu();
            this.DeselectCrew(true);
        }

        /// <summary>
        /// Opens the gym menu.
        /// </summary>
        public void OpenGymMenu()
        {
            // Same pattern as the profile menu but with the gym prefab. selectedCharacter is set
            // before deselecting.
            MainSceneController.subMenuOpened = true;
            var gymMenu = Instantiate(Resources.Load("MenuPrefabs/GymMenuPanel"), menuPanel.transform) as GameObject;
            gymMenu.SetActive(true);
            selectedCharacter = selectedObject.GetComponent<CharacterEntity>();
            gymMenu.GetComponent<GymMenuPanel>().selectedCrew = selectedObject;
            gymMenu.GetComponent<GymMenuPanel>().OpenMenu();
            this.DeselectCrew(true);
        }

        /// <summary>
        /// Upgrades the character.
        /// </summary>
        /// <param name="closeAction">The close action.</param>
        public void UpgradeCharacter(Action closeAction)
        {
            // The base gas cost is the value at position Level in Enum.GetValues of the chosen
            // cost enum, which lists values in order of their underlying numbers. Legendary crews
            // use their own table.
            var gasCost = selectedCharacter.Character.CharacterDesign.Rarity != Rarity.Legendary ?
                (int)(CharacterLevelUpGasCost)Enum.GetValues(typeof(CharacterLevelUpGasCost)).GetValue(selectedCharacter.Character.Level) :
                (int)(LegendaryCharacterLevelUpGasCost)Enum.GetValues(typeof(LegendaryCharacterLevelUpGasCost)).GetValue(selectedCharacter.Character.Level);

            var highestCostResearch = SingletonManager<ResearchManager>.Instance.GetHighestCompletedResearchOfType(ResearchDesignType.CrewLevelUpCost);
            if (highestCostResearch != null)
            {
                // A completed CrewLevelUpCost research lowers the cost by its Argument as a
                // percent. Example: 1000 gas with an Argument of 20 gives 1000 * 80 / 100 = 800.
                // Integer division has already truncated the value before Floor.
                gasCost = (int)Math.Floor((double)(gasCost * (100 - highestCostResearch.ResearchDesign.Argument) / 100));
            }

            // If the ship lacks gas, only the missing part is priced in Starbux. Example: a cost
            // of 800 with 500 held leaves 300 to buy. After the conversion, the upgrade is charged
            // whatever TotalGas holds when the callback runs.
            if (gasCost > gameManager.playerShipEntity.ship.TotalGas)
            {
                var leftoverCost = gasCost - gameManager.playerShipEntity.ship.TotalGas;
                var starbuxCost = sharedManager.GetStarbuxRequiredToPurchaseResources(leftoverCost);
                Action<ServerMessage> successAction = error => this.StartCharacterUpgrade(closeAction, gameManager.playerShipEntity.ship.TotalGas, error);
                var description = string.Format(localizationManager.GetLocalizedText("Acquire {0} {1} using {2} {3}?"), leftoverCost, localizationManager.GetLocalizedText("Gas"), starbuxCost, localizationManager.GetLocalizedText("Starbux"));
                this.ShowOptionsPanel(
                    localizationManager.GetLocalizedText("Not enough resources"),
                    description,
                    () => this.ConvertStarbuxToResource(gameManager.playerShipEntity.ship.GasItem, leftoverCost, starbuxCost, successAction));
            }
            else
            {
                // Enough gas: the upgrade starts at once with the full cost, and this path also
                // reports tutorial step 21.
                this.StartCharacterUpgrade(closeAction, gasCost);
                SingletonManager<TutorialManager>.Instance.StepComplete(21);
            }
        }

        /// <summary>
        /// Continues an upgrade after an optional conversion. An error from the conversion shows a
        /// popup whose close runs closeAction. Otherwise the server upgrade is requested, and the
        /// gas is deducted only in CharacterUpgradeComplete.
        /// </summary>
        public void StartCharacterUpgrade(Action closeAction, int gasCost = 0, ServerMessage error = null)
        {
            if (error == null)
            {
                SingletonManager<CharacterManager>.Instance.UpgradeCharacter(
                    selectedCharacter,
                    serverError => this.CharacterUpgradeComplete(serverError, gasCost, closeAction));
            }
            else
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true, closeAction);
            }
        }

        /// <summary>
        /// Applies a finished crew upgrade. Gas is subtracted locally only after the server accepts
        /// it. The level-up icon is cleared, the effects play, and endAction runs. On error,
        /// endAction runs when the popup closes instead.
        /// </summary>
        public void CharacterUpgradeComplete(ServerMessage error, int gasCost, Action endAction)
        {
            if (error == null)
            {
                gameManager.playerShipEntity.ship.TotalGas -= gasCost;
                this.selectedCharacter.SetLevelUpIconState(false);
                this.PlayCharacterLevelUpAnimation(this.selectedCharacter);
                this.UpdateResourcePanel();
                endAction();
                selectionBlocker.SetActive(false);
            }
            else
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true, endAction);
            }
        }

        /// <summary>
        /// Outside the tutorial, the camera focuses on the crew and zooms from the current scale to
        /// zoomMin over 1 s, then calls RefocusOnShip on the game manager. The effect, bounce and
        /// sound always play.
        /// </summary>
        public void PlayCharacterLevelUpAnimation(CharacterEntity characterEntity)
        {
            if (!TutorialManager.tutorialing)
            {
                gameManager.SetFocusTarget(characterEntity.gameObject);
                iTween.ValueTo(
                    gameManager.gameObject,
                    iTween.Hash(
                        "from",
                        gameManager.currentScale,
                        "to",
                        gameManager.zoomMin,
                        "time",
                        1f,
                        "onupdate",
                        "SetCurrentScale",
                        "onupdatetarget",
                        gameManager.gameObject,
                        "oncomplete",
                        "RefocusOnShip",
                        "oncompletetarget",
                        gameManager.gameObject));
            }

            characterEntity.RunLevelUpEffect();
            characterEntity.PlayBounceAnimation();
            SingletonManager<SoundManager>.Instance.PlaySound("levelUp.wav", characterEntity.gameObject.transform.position);
        }

        /// <summary>
        /// Opens the room profile menu.
        /// </summary>
        public void OpenRoomProfileMenu()
        {
            // Unlike the crew menus, this does nothing while a sub menu is open. selectedRoom is
            // set before DeselectRoom so UpgradeRoom can use it.
            if (!MainSceneController.subMenuOpened)
            {
                MainSceneController.subMenuOpened = true;
                var profileMenu = Instantiate(Resources.Load("MenuPrefabs/RoomMenuPanel"), menuPanel.transform) as GameObject;
                profileMenu.SetActive(true);
                selectedRoom = selectedObject.GetComponent<RoomEntity>();
                profileMenu.GetComponent<RoomMenuPanel>().selectedRoom = selectedObject;
                profileMenu.GetComponent<RoomMenuPanel>().OpenMenu();
                DeselectRoom(true);
            }
        }

        /// <summary>
        /// Upgrades the room.
        /// </summary>
        /// <param name="closeAction">The close action.</param>
        public void UpgradeRoom(Action closeAction)
        {
            // Upgrades selectedRoom to its next design; nothing happens when there is none.
            // Minerals are checked before gas, so when both are short, only the minerals are
            // offered for Starbux in this call. After a mineral conversion, the upgrade is charged
            // the minerals held at that moment and no gas. After a gas conversion, it is charged
            // the gas held and no minerals.
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            var roomDesign = selectedRoom.room.RoomDesign.UpgradedRoomDesign;
            if (roomDesign != null)
            {
                SingletonManager<TutorialManager>.Instance.StepComplete(28);
                if (roomDesign.MineralCost > gameManager.playerShipEntity.ship.TotalMinerals)
                {
                    var leftoverCost = roomDesign.MineralCost - gameManager.playerShipEntity.ship.TotalMinerals;
                    var starbuxCost = sharedManager.GetStarbuxRequiredToPurchaseResources(leftoverCost);
                    Action<ServerMessage> successAction = error =>
                        this.StartRoomUpgrade(closeAction, gameManager.playerShipEntity.ship.TotalMinerals, 0, error);
                    var description = string.Format(localizationManager.GetLocalizedText("Acquire {0} {1} using {2} {3}?"), leftoverCost, localizationManager.GetLocalizedText("Minerals"), starbuxCost, localizationManager.GetLocalizedText("Starbux"));
                    this.ShowOptionsPanel(
                        localizationManager.GetLocalizedText("Not enough resources"),
                        description,
                        () => this.ConvertStarbuxToResource(gameManager.playerShipEntity.ship.MineralItem, leftoverCost, starbuxCost, successAction));
                }
                else if (roomDesign.GasCost > gameManager.playerShipEntity.ship.TotalGas)
                {
                    var leftoverCost = roomDesign.GasCost - gameManager.playerShipEntity.ship.TotalGas;
                    var starbuxCost = sharedManager.GetStarbuxRequiredToPurchaseResources(leftoverCost);
                    Action<ServerMessage> successAction = error => this.StartRoomUpgrade(closeAction, 0, gameManager.playerShipEntity.ship.TotalGas, error);
                    var description = string.Format(localizationManager.GetLocalizedText("Acquire {0} {1} using {2} {3}?"), leftoverCost, localizationManager.GetLocalizedText("Gas"), starbuxCost, localizationManager.GetLocalizedText("Starbux"));
                    this.ShowOptionsPanel(
                        localizationManager.GetLocalizedText("Not enough resources"),
                        description,
                        () => this.ConvertStarbuxToResource(gameManager.playerShipEntity.ship.GasItem, leftoverCost, starbuxCost, successAction));
                }
                else
                {
                    // Both resources suffice: the design's full mineral and gas costs are charged.
                    this.StartRoomUpgrade(closeAction, roomDesign.MineralCost, roomDesign.GasCost);
                }
            }
        }

        /// <summary>
        /// Runs closeAction first whatever the outcome. On success it deducts the costs locally,
        /// collects the room's resources, sends the upgrade request, marks the room as Upgrading,
        /// and swaps its entity for the upgraded design. It then reselects the room with a
        /// simulated click. On error, closing the popup loads LoadingScene.
        /// </summary>
        public void StartRoomUpgrade(Action closeAction, int mineralCost = 0, int gasCost = 0, ServerMessage error = null)
        {
            closeAction();
            if (error == null)
            {
                gameManager.playerShipEntity.ship.TotalMinerals -= mineralCost;
                gameManager.playerShipEntity.ship.TotalGas -= gasCost;
                this.selectedRoom.CollectResources(false);
                SingletonManager<SoundManager>.Instance.PlaySound("constructionComplete.wav", selectedRoom.transform.position);
                SingletonManager<RoomManager>.Instance.UpgradeRoom(
                    selectedRoom.room.RoomId,
                    selectedRoom.room.RoomDesign.UpgradedRoomDesign.RoomDesignId);
                // The status is set before ReplaceRoom, so the replaced room starts out already in
                // the Upgrading state.
                selectedRoom.room.RoomStatus = RoomStatus.Upgrading;
                SingletonManager<RoomManager>.Instance.ReplaceRoom(
                    gameManager.playerShipEntity.ship,
                    this.selectedRoom,
                    this.selectedRoom.room.RoomDesign.UpgradedRoomDesign,
                    true);
                this.UpdateResourcePanel();
                this.RoomInputEvent(selectedRoom.gameObject, EventTriggerType.PointerClick);
                this.selectionBlocker.SetActive(false);
                this.selectedRoom.CreateBuildSmokeParticles();
            }
            else
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true, () => GoToScene("LoadingScene"));
            }
        }

        /// <summary>
        /// Purchases the ship.
        /// </summary>
        /// <param name="shipDesignId">The ship design identifier.</param>
        /// <param name="upgradeTime">The upgrade time.</param>
        /// <param name="mineralCost">The mineral cost.</param>
        /// <param name="starbuxCost">The starbux cost.</param>
        public void PurchaseShip(int shipDesignId, int upgradeTime, int mineralCost = 0, int starbuxCost = 0)
        {
            // The upgrade request is sent with no callback, and costs, design id and start time
            // are applied locally right away. The timer and canvas are then set up from these
            // values.
            SingletonManager<ShipManager>.Instance.UpgradeShip(null, shipDesignId);

            gameManager.playerShipEntity.ship.TotalMinerals -= mineralCost;
            SingletonManager<UserManager>.Instance.user.Credits -= starbuxCost;
            gameManager.playerShipEntity.ship.UpgradeShipDesignId = shipDesignId;
            gameManager.playerShipEntity.ship.UpgradeStartDate = sharedManager.CurrentTime();

            this.UpdateAllResourcePanels();
            this.DisplayShipUpgradeTimer();
            gameManager.playerShipEntity.StartShipUpgradeTimer();
            gameManager.EnvelopCanvasOverShip();
        }

        /// <summary>
        /// Displays the ship upgrade timer.
        /// </summary>
        public void DisplayShipUpgradeTimer()
        {
            gameManager.playerShipEntity.shipUpgradeTimerText.SetActive(true);
            gameManager.playerShipEntity.shipUpgradeTimerBarFrame.SetActive(true);
        }

        /// <summary>
        /// Rushes the ship upgrade clicked.
        /// </summary>
        public void RushShipUpgradeClicked()
        {
            // The rush price comes from the remaining upgrade time, clamped at zero. When the
            // user's credits fall short, the insufficient-Starbux dialogue opens instead of the
            // confirmation.
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            var starbuxCost = sharedManager.GetSpeedUpCostWithConstructionTime(
                Math.Max(0, gameManager.playerShipEntity.ship.UpgradeTimeRemaining));

            if (starbuxCost > SingletonManager<UserManager>.Instance.user.Credits)
            {
                this.ShowInsufficientStarbuxDialogue(starbuxCost);
            }
            else
            {
                var description = string.Format(localizationManager.GetLocalizedText("Speed up ship upgrade for {0} {1}?"), starbuxCost, localizationManager.GetLocalizedText("Starbux"));
                this.ShowOptionsPanel(localizationManager.GetLocalizedText("Rush Ship Upgrade"), description, () => this.RushShipUpgrade());
            }
        }

        /// <summary>
        /// Rushes the ship upgrade.
        /// </summary>
        public void RushShipUpgrade()
        {
            // Shows a wait panel while the rush request runs. On success, RushShipUpgradeComplete
            // reloads LoadingScene; on error, it only shows the message.
            selectionBlocker.SetActive(false);
            this.ShowWaitPanel(localizationManager.GetLocalizedText("Please wait..."));
            Action<ServerMessage> rushShipUpgradeAction = (error) => this.RushShipUpgradeComplete(error);
            SingletonManager<ShipManager>.Instance.RushShipUpgrade(rushShipUpgradeAction);
        }

        /// <summary>
        /// Rushes the ship upgrade complete.
        /// </summary>
        /// <param name="error">The error.</param>
        public void RushShipUpgradeComplete(ServerMessage error)
        {
            this.CloseWaitPanel();
            if (error == null)
            {
                GoToScene("LoadingScene");
            }
            else
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true);
            }
        }

        public void ShipUpgradeComplete()
        {
            GoToScene("LoadingScene");
        }

        /// <summary>
        /// The purchased character is handed to CrewDisplayScene through a static field before the
        /// scene loads.
        /// </summary>
        public void CrewDownloaded(Character character)
        {
            HidePopupPanel();
            CrewDisplaySceneController.purchasedCharacter = character;
            GoToScene("CrewDisplayScene");
        }

        public void ShowPurchasedCrew(Character character)
        {
            // Each call creates a new panel from the prefab under menuPanel, fills in the
            // character, and opens it.
            var panel = Instantiate(Resources.Load("MenuPrefabs/CrewPurchasePanel"), menuPanel.transform) as GameObject;
            panel.SetActive(true);
            panel.GetComponent<CrewPurchasePanel>().purchasedCharacter = character;
            panel.GetComponent<CrewPurchasePanel>().OpenMenu();
        }

        /// <summary>
        /// Shows the popup panel.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="isError">if set to <c>true</c> [is error].</param>
        /// <param name="closeAction">The close action.</param>
        /// <param name="spriteKey">The sprite key.</param>
        public void ShowPopupPanel(string title, string message, bool isError = false, Action closeAction = null, string spriteKey = null)
        {
            // Error popups play the error sound, and other popups play the menu-open sound.
            if (isError)
            {
                SingletonManager<SoundManager>.Instance.PlaySound("error.wav");
            }
            else
            {
                SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
            }

            // The icon is replaced only when a non-blank sprite key is given. Otherwise the icon
            // from the last popup stays.
            if (spriteKey != null && spriteKey.Trim() != string.Empty)
            {
                sharedManager.SetImageWithUnitySprite(this.popupPanel.icon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey(spriteKey));
            }
            

            // Overwrites any close action still pending from an earlier popup. The selection menu
            // is hidden so it does not stay over the popup.
            popupPanel.closeAction = closeAction;

            HideSelectionMenu();
            popupPanel.gameObject.SetActive(true);
            popupPanel.title.text = title;
            popupPanel.message.text = message;
        }

        /// <summary>
        /// Closes the popup and shows its button again. The stored close action runs after the
        /// panel is hidden and is then cleared, so it runs at most once.
        /// </summary>
        public void HidePopupPanel()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            this.popupPanel.button.SetActive(true);
            this.popupPanel.gameObject.SetActive(false);
            if (popupPanel.closeAction != null)
            {
                popupPanel.closeAction();
                popupPanel.closeAction = null;
            }
        }
    }
}
