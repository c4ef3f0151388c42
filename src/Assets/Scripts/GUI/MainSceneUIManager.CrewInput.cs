/*
 * Handles pointer and drag input on crew members, both on the ship and in the crew inventory. A
 * tap selects a crew: it gets a highlight and a context menu. A drag leads to a placement attempt.
 * CrewInputEvent chooses between three things: selecting, starting a drag of a crew already in a
 * room, or passing drag events to the inventory scroll view until the pointer has moved far enough
 * vertically to pull the crew out. Both drag paths hang the crew under a mouse attachment and
 * start DraggingCrew. After that, CheckCrewPlacement waits for the pointer to let go, finds the
 * room under the crew, and then moves, donates, returns or offers to fire it. The Deselect methods
 * reset the shared state this relies on: selectedObject, mouseAttachment, selectionHighlight and
 * the static MainSceneController flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;
using UnityEngine.Purchasing;

namespace PixelStarships
{
    public partial class MainSceneUIManager : TempSingleton<MainSceneUIManager>
    {
        /// <summary>
        /// Entry point for every EventTrigger event on a crew. Crews with a nonzero RoomId take the
        /// selection and drag path. Room-less crews take the inventory drag path, except donated
        /// crews that are owned by this ship, which get no handling here.
        /// </summary>
        public void CrewInputEvent(GameObject crew, EventTriggerType type, PointerEventData data)
        {
            // Enter, exit, down and up events are dropped, so only click, drag and other trigger
            // types get through. Nothing at all is handled while MainSceneController.subMenuOpened
            // is set.
            if (type != EventTriggerType.PointerEnter && type != EventTriggerType.PointerExit && type != EventTriggerType.PointerDown && type != EventTriggerType.PointerUp && !MainSceneController.subMenuOpened)
            {
                CharacterEntity characterEntity = crew.GetComponent<CharacterEntity>();
                Character character = characterEntity.Character;
                
                // A nonzero RoomId means the crew sits in a ship room; zero means it is in the
                // inventory list.
                if (character.RoomId != 0)
                {
                    // When something is already selected, only available crews react. A crew that
                    // is not available ignores input until the selection is cleared.
                    if(selectedObject != null)
                    {
                        if(character.IsAvailable)
                        {
                            // Input on the crew that is already selected: BeginDrag picks it up,
                            // and any other event deselects it.
                            if (selectedObject == crew)
                            {
                                if (type == EventTriggerType.BeginDrag)
                                {
                                    SingletonManager<SoundManager>.Instance.PlaySound(character.CharacterDesign.TapSoundFileId, crew.transform.position);
                                    HideSelectionMenu();

                                    // Disabling the container's EventTrigger stops this crew from
                                    // raising further events while it is held. The return paths in
                                    // CheckCrewPlacement enable it again for inventory crews.
                                    characterEntity.container.GetComponent<EventTrigger>().enabled = false;

                                    StartCoroutine(DraggingCrew(crew));
                                }
                                else
                                    Deselect();

                            }
                            else if (type != EventTriggerType.EndDrag)
                            {
                                // A different object was selected. This event, unless it is
                                // EndDrag, clears the old selection first.
                                Deselect();
                                // Re-runs the same event against the new selection state, so when
                                // nothing is left selected a single click on this crew goes
                                // straight to the selection branch below.
                                CrewInputEvent(crew, type, data);
                            }
                        }
                        
                    }
                    else if(type == EventTriggerType.PointerClick && gameManager.viewPort.GetComponent<CanvasGroup>().interactable)
                    {
                        SingletonManager<SoundManager>.Instance.PlaySound(character.CharacterDesign.TapSoundFileId, crew.transform.position);

                        // A crew in a Training room with a training design set and an end time
                        // already in the past opens the training results instead of being
                        // selected. For example, training that ended one second ago shows the
                        // results.
                        if (characterEntity.CurrentRoom.room.RoomType == RoomType.Training && character.TrainingDesignId != 0 && character.TrainingEndDate < sharedManager.CurrentTime())
                        {
                            TrainingResultsMenuPanel.rushed = false;
                            OpenTrainingResultsMenu(characterEntity, SingletonManager<TrainingManager>.Instance.GetTrainingDesignById(character.TrainingDesignId));
                        }
                        else
                        {
                            // Stops the crew wandering so it stays still under the highlight.
                            // Dimming the inner layer to half alpha and turning off the UI layer
                            // mark the selection mode.
                            characterEntity.StopWander();

                            selectedObject = crew;

                            gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 0.5f;
                            SetUILayerState(false);

                            //Set up groupboundary
                            gameManager.playerShipEntity.clickDetector.SetActive(true);

                            //Set up BG highlight
                            characterEntity.SetBorderState(true);

                            // The highlight image's alpha is set to zero, so it is invisible. It
                            // still provides a rect sized like the crew for the menu and the mouse
                            // attachment.
                            GameObject highlight = selectionHighlight;
                            Color tempHighlightColor = highlight.GetComponent<Image>().color;
                            tempHighlightColor.a = 0f;  //no alpha no light
                            highlight.GetComponent<Image>().color = tempHighlightColor;

                            highlight.SetActive(true);
                            highlight.GetComponent<RectTransform>().sizeDelta = new Vector2(crew.GetComponent<RectTransform>().sizeDelta.x, crew.GetComponent<RectTransform>().sizeDelta.y);

                            // The highlight is placed in characterLayer while its local position
                            // is computed from the crew's. It then moves to selectionLayer below;
                            // SetParent keeps the world position by default, so it stays over the
                            // crew. Scale is reset after each move because keeping the world
                            // position can change the local scale.
                            selectionHighlight.transform.SetParent(gameManager.playerShipEntity.characterLayer.transform);
                            selectionHighlight.transform.localScale = Vector3.one;

                            // Centres the highlight on the crew's rect. Example: a crew at local
                            // (100, 40) with rect centre (0, 20) puts the highlight at (100, 60,
                            // 0).
                            highlight.transform.localPosition = new Vector3(crew.transform.localPosition.x + crew.GetComponent<RectTransform>().rect.center.x, crew.transform.localPosition.y + crew.GetComponent<RectTransform>().rect.center.y, 0);

                            //Attach object to mouse
                            mouseAttachment = Instantiate(mouseAttachPrefab, highlight.transform);
                            mouseAttachment.transform.localScale = Vector3.one;
                            mouseAttachment.transform.localPosition = Vector3.zero;
                            mouseAttachment.transform.SetAsLastSibling();
                            mouseAttachment.name = "MouseAttachment";

                            // Reparenting with worldPositionStays false and a zero local position
                            // puts the crew exactly at the attachment's origin, which is the
                            // centre of the highlight.
                            crew.transform.SetParent(mouseAttachment.transform, false);
                            crew.transform.localPosition = Vector3.zero;

                            selectionHighlight.transform.SetParent(selectionLayer.transform);
                            selectionHighlight.transform.localScale = Vector3.one;

                            //Selection Menu
                            ShowCrewSelectionMenu(characterEntity);

                            SingletonManager<TutorialManager>.Instance.StepComplete(39);
                        }
                        
                    }
                }
                else if(!character.IsDonated || character.OwnerShipId != gameManager.playerShipEntity.ship.ShipId)
                {
                    if (type == EventTriggerType.BeginDrag)
                    {
                        // Uses the mouse position when a mouse is present, otherwise the first
                        // touch. Drag distance is measured from this point.
                        initDragPos = Input.mousePresent ? Input.mousePosition : (Vector3)Input.GetTouch(0).position;
                        beginDrag = true;
                        inventoryCharacterScroller.GetComponent<ScrollRect>().SendMessage("OnBeginDrag", data);
                    }
                    else if (beginDrag)
                    {
                        if (type == EventTriggerType.Drag)
                        {
                            // Read fresh on every Drag event; only the vertical distance from the
                            // start point is used.
                            Vector3 screenPosition = Input.mousePresent ? Input.mousePosition : (Vector3)Input.GetTouch(0).position;

                            float mouseDis = Mathf.Abs(screenPosition.y - initDragPos.y);

                            // More than 30 units of vertical travel lifts the crew out of the
                            // list. Example: a start y of 200 and a current y of 235 gives 35, so
                            // the crew is lifted. A current y of 220 gives 20, so the list keeps
                            // scrolling.
                            if (mouseDis > 30)
                            {
                                // Clearing beginDrag makes later Drag and EndDrag events of this
                                // gesture skip this branch, and the disabled trigger stops new
                                // ones. From here on, placement is driven by the coroutine.
                                beginDrag = false;
                                characterEntity.container.GetComponent<EventTrigger>().enabled = false;

                                HideInventory();

                                selectedObject = crew;

                                gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 0.5f;
                                SetUILayerState(false);

                                //Set up groupboundary
                                gameManager.playerShipEntity.clickDetector.SetActive(true);

                                //Set up BG highlight
                                characterEntity.SetBorderState(true);
                                // Unlike the on-ship selection, the inventory path also turns on
                                // the crew's bar.
                                characterEntity.SetBarState(true);

                                GameObject highlight = selectionHighlight;
                                Color tempHighlightColor = highlight.GetComponent<Image>().color;
                                tempHighlightColor.a = 0f;  //no alpha no light
                                highlight.GetComponent<Image>().color = tempHighlightColor;

                                highlight.SetActive(true);
                                highlight.GetComponent<RectTransform>().sizeDelta = new Vector2(crew.GetComponent<RectTransform>().sizeDelta.x, crew.GetComponent<RectTransform>().sizeDelta.y);

                                // The crew has no ship position yet, so the highlight is put
                                // directly under the pointer, converted into the first zoom
                                // canvas's coordinates.
                                highlight.transform.position = sharedManager.ConvertScreenToCanvasPosition(screenPosition, gameManager.zoomCanvas[0]);

                                //Attach object to mouse
                                mouseAttachment = Instantiate(mouseAttachPrefab, selectionHighlight.transform);
                                mouseAttachment.transform.localScale = Vector3.one;
                                mouseAttachment.transform.localPosition = Vector3.zero;
                                mouseAttachment.transform.SetAsLastSibling();
                                mouseAttachment.name = "MouseAttachment";

                                crew.transform.SetParent(mouseAttachment.transform, false);
                                crew.transform.localPosition = Vector3.zero;

                                StartCoroutine(DraggingCrew(crew));
                                // Sends OnEndDrag so the ScrollRect finishes the drag that
                                // OnBeginDrag started when the crew leaves the list.
                                inventoryCharacterScroller.GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
                            }
                            else
                            {
                                // Small vertical moves are passed on so the list scrolls as usual.
                                inventoryCharacterScroller.GetComponent<ScrollRect>().SendMessage("OnDrag", data);
                            }
                        }
                        else if (type == EventTriggerType.EndDrag)
                        {
                            // A drag that never passed the threshold ends as a plain scroll, and
                            // the flag is reset for the next gesture.
                            inventoryCharacterScroller.GetComponent<ScrollRect>().SendMessage("OnEndDrag", data);
                            
                            beginDrag = false;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Ends a crew selection. It restores the inner layer alpha and the UI layer, removes the
		/// border and bubble, and hides the highlight, click detector and menu. selectedObject is
		/// read without a null check, so a crew must be selected. Callers that have already
		/// positioned the crew pass false to skip ResetCrewPosition.
		/// </summary>
		public void DeselectCrew(bool resetCrewPos = true)
        {
			gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 1.0f;
            SetUILayerState(true);

			CharacterEntity characterEntity = selectedObject.GetComponent<CharacterEntity>();
            characterEntity.SetBorderState(false);
			characterEntity.HideBubbleAnimation();
			Character character = characterEntity.Character;

			if (resetCrewPos)
            {
                SingletonManager<CharacterManager>.Instance.ResetCrewPosition(characterEntity, gameManager.playerShipEntity);
			}

			// Only crews that are in a room get their animation restarted; inventory crews are
			// left as they are.
			if (character.RoomId != 0)
            {
				characterEntity.InitializeAnimation();
			}

            // Clearing selectedObject here is what lets the next click in CrewInputEvent start a
            // new selection.
            selectedObject = null;
			selectionHighlight.SetActive(false);

			gameManager.playerShipEntity.clickDetector.SetActive(false);

			HideSelectionMenu();

            //Deattach attached object from mouse
            Destroy(mouseAttachment);
		}

		/// <summary>
		/// Ends a module selection with the same teardown as for crews. If the selected object has
		/// a ModuleEntity, its border goes back to black and, when asked, it is reparented into its
		/// room's moduleContainer. Other objects only get the shared teardown.
		/// </summary>
		public void DeselectModule(bool resetModulePos = true)
        {
			gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 1.0f;
            SetUILayerState(true);

			ModuleEntity moduleEntity = selectedObject.GetComponent<ModuleEntity>();

            if(moduleEntity != null)
            {
                moduleEntity.border.GetComponent<Image>().color = Color.black;

                if (resetModulePos)
                {
                    moduleEntity.transform.SetParent(moduleEntity.roomEntity.moduleContainer.transform);
                }
            }
            

			selectedObject = null;
			selectionHighlight.SetActive(false);
			
			gameManager.playerShipEntity.clickDetector.SetActive(false);

			HideSelectionMenu();

			//Deattach attached object from mouse
			Destroy(mouseAttachment);
		}

		/// <summary>
		/// Ends an equipment item selection. Unlike the other Deselect methods, it accepts a null
		/// selectedObject. A selected item gets its EventTrigger back and, when asked, returns as
		/// the first child of inventoryEquipmentList at local origin and scale one.
		/// </summary>
		public void DeselectItem(bool resetItemPos = true)
        {
			gameManager.playerShipEntity.innerLayer.GetComponent<CanvasGroup>().alpha = 1.0f;
            SetUILayerState(true);

            if(selectedObject != null)
            {
                selectedObject.GetComponent<EventTrigger>().enabled = true;
                if (resetItemPos)
                {
                    selectedObject.transform.SetParent(inventoryEquipmentList.transform);
                    selectedObject.transform.localScale = Vector3.one;
                    selectedObject.transform.localPosition = Vector3.zero;
                    selectedObject.transform.SetAsFirstSibling();
                }
            }
            

			selectedObject = null;
			selectionHighlight.SetActive(false);

			gameManager.playerShipEntity.clickDetector.SetActive(false);

			HideSelectionMenu();

			//Deattach attached object from mouse
			Destroy(mouseAttachment);
		}

		/// <summary>
		/// Opens the selection menu for a module, unless a sub menu is open. It raises the
		/// selectionMenuOpened and ignoreMouse flags and makes selectionLayer catch raycasts. It
		/// shows only the module panel, places the menu on the highlight, grows its size from zero
		/// to the highlight size over 0.2 s through SetSelectionMenuSize on this object, and scales
		/// the panel in from x = 0 over 0.5 s.
		/// </summary>
		public void ShowModuleSelectionMenu(ModuleEntity moduleEntity)
        {
			if(!MainSceneController.subMenuOpened)
            {
				MainSceneController.selectionMenuOpened = true;
				MainSceneController.ignoreMouse = true;

				selectionLayer.GetComponent<Image>().raycastTarget = true;

				SelectionMenu selectionMenuTemp = selectionMenu.GetComponent<SelectionMenu>();

				selectionMenuTemp.roomMenuPanel.SetActive(false);
				selectionMenuTemp.characterMenuPanel.SetActive(false);

				//Select Module
				selectionMenuTemp.moduleMenuPanel.SetActive(true);

				selectionMenuTemp.moduleProfileButton.SetActive(true);
				selectionMenuTemp.moduleRemoveButton.SetActive(true);

				selectionMenu.SetActive(true);
				selectionMenu.transform.localPosition = selectionHighlight.transform.localPosition;
				// The size is zeroed before the tween so the menu visibly grows out of the
				// highlight instead of jumping to its old size.
				selectionMenu.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				selectionMenuTemp.moduleMenuPanel.transform.localScale = Vector3.one;
				iTween.ValueTo(selectionMenu, iTween.Hash("from", Vector2.zero, "to", selectionHighlight.GetComponent<RectTransform>().sizeDelta, "time", 0.2f, "onupdate", "SetSelectionMenuSize", "onupdatetarget", this.gameObject));
				iTween.ScaleFrom(selectionMenuTemp.moduleMenuPanel, iTween.Hash("x", 0f, "time"	, 0.5f));

			}

		}

		/// <summary>
		/// Opens the crew selection menu with the same layout and animation as the module menu.
		/// Which buttons it shows depends on availability, donation, level-up state and training.
		/// The highlight must already be placed, because the menu takes its position and target
		/// size from it.
		/// </summary>
		public void ShowCrewSelectionMenu(CharacterEntity characterEntity )
        {
			if(!MainSceneController.subMenuOpened)
            {
				MainSceneController.selectionMenuOpened = true;
				MainSceneController.ignoreMouse = true;

				selectionLayer.GetComponent<Image>().raycastTarget = true;

				characterEntity.ShowBubbleAnimation();

				SelectionMenu selectionMenuTemp = selectionMenu.GetComponent<SelectionMenu>();

				selectionMenuTemp.roomMenuPanel.SetActive(false);
				selectionMenuTemp.moduleMenuPanel.SetActive(false);

				//Select Character

				selectionMenuTemp.characterMenuPanel.SetActive(true);

				selectionMenuTemp.characterProfileButton.SetActive(true);
				selectionMenuTemp.characterRemoveButton.SetActive(true);

				// The AI button is shown only when the ship has a Command room.
				selectionMenuTemp.characterAIButton.SetActive(gameManager.playerShipEntity.ship.HasRoomOfType(RoomType.Command));
				
				if(characterEntity.Character.IsAvailable)
                {
					// The profile button doubles as the Level Up button. It turns into Level Up
					// only for crews that can level up and are not donated.
					if(characterEntity.Character.CanLevelUp && !characterEntity.Character.IsDonated)
                    {
						sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterProfileIcon.GetComponent<Image> (), spriteManager.GetSpriteByKey ("buttonIcon_Upgrade"));
						selectionMenuTemp.characterProfileText.text = localizationManager.GetLocalizedText("Level Up");

                    }
                    else
                    {
						sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterProfileIcon.GetComponent<Image> (), spriteManager.GetSpriteByKey ("buttonIcon_Profile"));
						selectionMenuTemp.characterProfileText.text = localizationManager.GetLocalizedText("Profile");						
					}

					// Training buttons appear only in a Training room with Normal status, for
					// crews that are not donated. In any other room, both Train and Rush are
					// hidden.
					if(characterEntity.CurrentRoom.room.RoomStatus == RoomStatus.Normal &&
						characterEntity.CurrentRoom.room.RoomType == RoomType.Training &&
						!characterEntity.Character.IsDonated)
                    {
						// While training runs, Rush replaces Train and Remove is hidden, so a crew
						// in training cannot be stored.
						if(characterEntity.Character.TrainingDesignId != 0)
                        {
							selectionMenuTemp.characterTrainButton.SetActive(false);
							selectionMenuTemp.characterRushButton.SetActive(true);

							selectionMenuTemp.characterRemoveButton.SetActive(false);

							// The rush price comes from the seconds of training left. A price of
							// zero or less shows the localized "Rush" label with the rush sprite
							// centred. A positive price shows the number with the Starbux sprite
							// raised 5 units.
							int cost = Singleton<SharedManager> .Instance.GetSpeedUpCostWithConstructionTime ((characterEntity.Character.TrainingEndDate - sharedManager.CurrentTime ()).TotalSeconds);
							if (cost > 0) 
							{
								selectionMenuTemp.characterRushIcon.GetComponent<RectTransform> ().anchoredPosition = new Vector3 (0, 5, 0);
								sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterRushIcon, starbuxSprite);
								selectionMenuTemp.characterRushText.text = cost.ToString ();
							}
							else 
							{
								selectionMenuTemp.characterRushIcon.GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;
								sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterRushIcon, rushSprite);
								selectionMenuTemp.characterRushText.text = localizationManager.GetLocalizedText ("Rush");
							}
						}
						else
                        {
							selectionMenuTemp.characterTrainButton.SetActive(true);
							selectionMenuTemp.characterRushButton.SetActive(false);
						}
					}
                    else
                    {
						selectionMenuTemp.characterTrainButton.SetActive(false);
						selectionMenuTemp.characterRushButton.SetActive(false);
					}
				}
                else
                {
					// An unavailable crew gets only the Rush button. Profile, Remove, Train and AI
					// are all hidden.
					selectionMenuTemp.characterRushButton.SetActive(true);

					selectionMenuTemp.characterProfileButton.SetActive(false);
					selectionMenuTemp.characterRemoveButton.SetActive(false);
					selectionMenuTemp.characterTrainButton.SetActive(false);
					selectionMenuTemp.characterAIButton.SetActive(false);

					// Here the price is based on the time until AvailableDate, not on training,
					// and it uses the same zero-or-less rule as the training rush.
					int cost = Singleton<SharedManager>.Instance.GetSpeedUpCostWithConstructionTime((characterEntity.Character.AvailableDate - sharedManager.CurrentTime()).TotalSeconds);
					if(cost > 0)
                    {
						selectionMenuTemp.characterRushIcon.GetComponent<RectTransform>().anchoredPosition = new Vector3(0,5,0);
                        sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterRushIcon, starbuxSprite);
						selectionMenuTemp.characterRushText.text = cost.ToString();
					}
					else
                    {
						selectionMenuTemp.characterRushIcon.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
                        sharedManager.SetImageWithUnitySprite (selectionMenuTemp.characterRushIcon, rushSprite);
						selectionMenuTemp.characterRushText.text = localizationManager.GetLocalizedText("Rush");
					}
				}

        		selectionMenu.SetActive(true);
				selectionMenu.transform.localPosition = selectionHighlight.transform.localPosition;
				selectionMenu.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
				selectionMenuTemp.characterMenuPanel.transform.localScale = Vector3.one;
				iTween.ValueTo(selectionMenu, iTween.Hash("from", Vector2.zero, "to", selectionHighlight.GetComponent<RectTransform>().sizeDelta, "time", 0.2f, "onupdate", "SetSelectionMenuSize", "onupdatetarget", this.gameObject));
				iTween.ScaleFrom(selectionMenuTemp.characterMenuPanel, iTween.Hash("x", 0f, "time"	, 0.5f));

			
			}
		}

		/// <summary>
		/// Sets the local scale of the whole selection menu, not just one of its panels.
		/// </summary>
		public void SetSelectionCharacterMenuScale(Vector3 scale)
        {
			selectionMenu.transform.localScale = scale;
		}

        /// <summary>
        /// Starts the drag. mouseObject records the crew, and AttachObjectToMouse moves the
        /// highlight, which holds the crew through mouseAttachment. Placement checking starts one
        /// frame later, so AttachObjectToMouse has already run for a frame when CheckCrewPlacement
        /// starts waiting on mouseAttached.
        /// </summary>
        public IEnumerator DraggingCrew(GameObject crew)
        {
            mouseObject = crew;
            StartCoroutine(AttachObjectToMouse(selectionHighlight));

            yield return null;

            StartCrewPlacement();
        }

        /// <summary>
        /// Reads mouseObject, so it must be called after DraggingCrew has set it.
        /// </summary>
        public void StartCrewPlacement()
        {
            StartCoroutine(CheckCrewPlacement(mouseObject));
        }

        /// <summary>
        /// Runs once the pointer lets go. It waits for mouseAttached to become false, finds the
        /// room under the crew, and then moves it to that room, offers a donation, returns it to
        /// where it came from, or offers to fire it. Every path ends with the crew deselected
        /// without a position reset, the attachments cleared and the panels refreshed.
        /// </summary>
        public IEnumerator CheckCrewPlacement(GameObject crew)
        {
            RoomEntity targetRoom = null;
            yield return new WaitUntil(() => !mouseAttached);

            //Detach and fill the player corrditionally
            crew.transform.SetParent(gameManager.playerShipEntity.roomLayer.transform);
            crew.transform.localScale = Vector3.one;
            
            //Loop all rooms and check collider
            Vector3 crewPos = new Vector3(crew.GetComponent<RectTransform>().anchoredPosition.x, crew.GetComponent<RectTransform>().anchoredPosition.y, 0);

            // Iterates a copy of the room list and skips entities without room data. The first
            // room whose offsetMin and offsetMax strictly enclose the crew wins. Example: a room
            // from (0, 0) to (50, 25) contains (20, 10) but not (50, 10), which lies on its edge.
            foreach (RoomEntity roomEntity in gameManager.playerShipEntity.roomEntities.ToArray())
            {
                if (roomEntity.room == null)
                    continue;
                RectTransform roomTrf = roomEntity.GetComponent<RectTransform>();
                if (crewPos.x > roomTrf.offsetMin.x && crewPos.x < roomTrf.offsetMax.x)
                {
                    if (crewPos.y > roomTrf.offsetMin.y && crewPos.y < roomTrf.offsetMax.y)
                    {
                        targetRoom = roomEntity;
                        break;
                    }
                }
            }

            CharacterEntity characterEntity = crew.GetComponent<CharacterEntity>();

            //Free movable
            if (targetRoom != null && targetRoom != characterEntity.CurrentRoom && targetRoom.room.RoomDesign.Rows * targetRoom.room.RoomDesign.Columns > 1 && targetRoom.room.RoomStatus != RoomStatus.Inventory)
            {
                //Council logic
                if (CheckCrewValidPlacement(characterEntity, targetRoom))
                {
                    //Expedition
                    if (targetRoom.room.RoomDesign.RoomType == RoomType.Council && !characterEntity.Character.IsDonated)
                    {
                        Action donateAction = delegate ()
                        {
                            DonateCrewToAlliance(characterEntity);
                        };

                        ShowOptionsPanel(localizationManager.GetLocalizedText("Expedition"), localizationManager.GetLocalizedText("Send this crew on an expedition? Other alliance members can use this crew for 24 hours."), donateAction, 0f);

                        if (characterEntity.Character.RoomId != 0)
                        {
                            SingletonManager<CharacterManager>.Instance.ResetCrewPosition(characterEntity, gameManager.playerShipEntity);
                        }
                        else
                        {
                            characterEntity.transform.SetParent(inventoryCharacterList.transform, false);
                            characterEntity.container.GetComponent<EventTrigger>().enabled = true;

                            SortCrewList();
                        }

                    }
                    else
                    {
                        //Move crew
                        //Crew Capacity
                        //Make sure the crew in space
                        if (characterEntity.Character.RoomId != 0 || (gameManager.playerShipEntity.ship.TotalCrewInShip < gameManager.playerShipEntity.ship.CrewCapacity))
                        {
                            // The server reply is only checked for errors. The move is applied
                            // locally right away, before the reply arrives.
                            Action<ServerMessage> onCompleted = delegate (ServerMessage error)
                            {
                                MoveCharacterToRoomComplete(error, characterEntity, targetRoom);


                            };

                            SingletonManager<CharacterManager>.Instance.MoveCharacterToRoom(characterEntity.Character.CharacterId, targetRoom.room.RoomId, onCompleted);

                            SingletonManager<SoundManager>.Instance.PlaySound(characterEntity.Character.CharacterDesign.ActionSoundFileId, characterEntity.transform.position);

							SingletonManager<CharacterManager>.Instance.MoveCrewToRoom(characterEntity, targetRoom, gameManager.playerShipEntity);

                            // Reports tutorial step 40 when the crew lands in a Laser room.
                            if (targetRoom.room.RoomDesign.RoomType == RoomType.Laser)
                                SingletonManager<TutorialManager>.Instance.StepComplete(40);

                            DeselectCrew(false);
                            ClearMouseAttachments();

                            UpdateAllResourcePanels();
                            AllowMainSceneUpdate();

                            // This branch runs the shared teardown itself and leaves here, so the
                            // teardown at the end does not run twice.
                            yield break;
                        }
                        else
                        {
                            characterEntity.transform.SetParent(inventoryCharacterList.transform, false);
                            characterEntity.container.GetComponent<EventTrigger>().enabled = true;

                            SortCrewList();

                            ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), localizationManager.GetLocalizedText("You don't have enough living space to accommodate this crew member. Build or Upgrade a bedroom to increase space."), true);
                        }

                    }

                }
                else
                {
                    Debug.LogWarning("Test");

                    // The room refused the crew: a crew from a room goes back to it, and an
                    // inventory crew goes back into the sorted inventory list with its trigger
                    // enabled.
                    if (characterEntity.Character.RoomId != 0)
                    {
                        SingletonManager<CharacterManager>.Instance.ResetCrewPosition(characterEntity, gameManager.playerShipEntity);
                    }
                    else
                    {
                        characterEntity.transform.SetParent(inventoryCharacterList.transform, false);
                        characterEntity.container.GetComponent<EventTrigger>().enabled = true;

                        SortCrewList();
                    }
                }



            }
            else
            {
                // No usable target: the crew returns to its origin, the same way as after a
                // refusal.
                if (characterEntity.Character.RoomId != 0)
                {
                    SingletonManager<CharacterManager>.Instance.ResetCrewPosition(characterEntity, gameManager.playerShipEntity);
                }
                else
                {
                    characterEntity.transform.SetParent(inventoryCharacterList.transform, false);
                    characterEntity.container.GetComponent<EventTrigger>().enabled = true;

                    SortCrewList();
                }

                //Not in any rooms
                if(targetRoom == null && characterEntity.Character.CharacterDesignId > 6)
                {
                    //Character Logic
                    AskToFireCrew(characterEntity);
                }
            }

			// Shared end of every path that did not move the crew: deselect without resetting the
			// position, because the crew was already placed above, then clear the attachments and
			// resume the main scene updates.
			DeselectCrew(false);
			ClearMouseAttachments();

			UpdateAllResourcePanels();
			AllowMainSceneUpdate();
		}

		/// <summary>
		/// Called with the server's answer to a room move. It acts only on an error: the selection
		/// is cleared if one still exists, the attachments are removed, and an error popup is shown
		/// whose close loads LoadingScene.
		/// </summary>
		public void MoveCharacterToRoomComplete(ServerMessage error, CharacterEntity characterEntity, RoomEntity roomEntity)
        {
			if(error != null)
            {
				if (selectedObject != null)
					DeselectCrew();
				ClearMouseAttachments();

				ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true, delegate() { 
                        GoToScene("LoadingScene");
                    });
			}
		}

        /// <summary>
        /// Sends a crew out as an alliance donation. The donation request is sent without waiting
        /// for a reply, and the local state is updated at once. The crew leaves its room, returns
        /// to the inventory list with input enabled, gets a DeploymentDate of now and starts its
        /// donation timer.
        /// </summary>
        public void DonateCrewToAlliance(CharacterEntity donatedCrew)
        {
            SingletonManager<SoundManager>.Instance.PlaySound(donatedCrew.Character.CharacterDesign.ActionSoundFileId, donatedCrew.transform.position);

            SingletonManager<AllianceManager>.Instance.DonateCharacter(donatedCrew.Character.CharacterId);
            donatedCrew.GetComponent<CharacterEntity>().StopWander();

            // The room's crew list is updated before CurrentRoom is cleared below, because the
            // removal goes through CurrentRoom.
            if (donatedCrew.Character.RoomId != 0)
            {
                donatedCrew.Character.RoomId = 0;
                donatedCrew.CurrentRoom.friendlyCharactersInRoom.Remove(donatedCrew);
            }
            donatedCrew.CurrentRoom = null;
            donatedCrew.TargetRoom = null;

            donatedCrew.transform.SetParent(inventoryCharacterList.transform, false);
            donatedCrew.container.GetComponent<EventTrigger>().enabled = true;

            donatedCrew.transform.localScale = Vector3.one;

            donatedCrew.Character.DeploymentDate = sharedManager.CurrentTime();
            donatedCrew.StartDonationTimer();

            SortCrewList();

            UpdateStatusPanel();
            UpdateResourcePanel();
        }

        /// <summary>
        /// Returns whether a crew may enter a room, showing the reason as a popup when it may not.
        /// A room is full when its friendly crew count reaches its Columns. For example, 4 crews in
        /// a room with 4 columns refuse a fifth with a message naming 4. A Council room also
        /// refuses donated crews, and refuses any crew when it is the only one on the ship.
        /// </summary>
        public bool CheckCrewValidPlacement(CharacterEntity characterEntity, RoomEntity roomEntity)
        {
            if (roomEntity.friendlyCharactersInRoom.Count >= roomEntity.room.RoomDesign.Columns)
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You can only put {0} characters in this room!"), roomEntity.room.RoomDesign.Columns), true);
                return false;
            }

            if (roomEntity.room.RoomDesign.RoomType == RoomType.Council)
            {
                if (characterEntity.Character.IsDonated)
                {
                    ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You can't donate this Crew as it belongs to another player."), true);
                    return false;
                }
                else
                {
                    if (gameManager.playerShipEntity.ship.TotalCrewInShip == 1)
                    {
                        ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), localizationManager.GetLocalizedText("You need to keep at least one crew on your ship to keep it safe and running!"), true);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Offers to fire a crew owned by this ship; crews owned by another ship get a refusal
        /// popup. The refund depends on rarity: below Epic gives 100 minerals, Epic up to Legendary
        /// gives 25 Starbux, and Legendary or above gives 100 Starbux. Example: an Epic crew gets
        /// 25 Starbux.
        /// </summary>
        public void AskToFireCrew(CharacterEntity characterEntity)
        {
            if(characterEntity.Character.OwnerShipId != gameManager.playerShipEntity.ship.ShipId)
            {
                ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("You can't fire this crew as it belongs to another player."), true);
                return;
            }

            int refund = 100;
            CurrencyType refundType = CurrencyType.Starbux;
            int rarity = (int)characterEntity.Character.CharacterDesign.Rarity;
            if (rarity < (int)Rarity.Epic)
            {
                refundType = CurrencyType.Mineral;
            }
            else if (rarity < (int)Rarity.Legendary)
            {
                refund = 25;
            }

            // The refund and its type are captured in the stored yes action, so FireCrew gets
            // exactly the amount shown in the question.
            optionsPanelYesAction = delegate()
            {
                FireCrew(characterEntity, refund, refundType);
            };

            string question = string.Format(localizationManager.GetLocalizedText("Would you like to fire \"{0}\" and get {1} {2} back?"), characterEntity.Character.CharacterName, refund, localizationManager.GetLocalizedText(refundType.ToString()));
            ShowOptionsPanel(localizationManager.GetLocalizedText("Fire Crew"), question, optionsPanelYesAction, 3f);
        }

        /// <summary>
        /// Removes a crew for good after crediting the refund. Starbux go to the user's credits.
        /// Minerals are capped at the ship's capacity: for example, 950 held, a capacity of 1000
        /// and a refund of 100 give 1000. The delete request is sent with no callback, and the crew
        /// is removed locally right away.
        /// </summary>
        public void FireCrew(CharacterEntity characterEntity, int refund = 0, CurrencyType resourceType = CurrencyType.Mineral)
        {
            if (resourceType == CurrencyType.Starbux)
            {
                SingletonManager<UserManager>.Instance.user.Credits += refund;
            }
            else
            {
                gameManager.playerShipEntity.ship.TotalMinerals = Mathf.Min(gameManager.playerShipEntity.ship.TotalMinerals + refund, gameManager.playerShipEntity.ship.MineralCapacity);
            }

            SingletonManager<CharacterManager>.Instance.DeleteCharacter(characterEntity.Character.CharacterId, null);
            // The crew has to leave three lists: the ship's Characters, the ship entity's
            // characterEntities, and CharacterManager.allCharacters, where it is matched by id.
            gameManager.playerShipEntity.ship.Characters.Remove(characterEntity.Character);
            gameManager.playerShipEntity.characterEntities.Remove(characterEntity);

            // Loops over a copy so removing from allCharacters inside the loop is allowed, and
            // stops at the first matching id.
            foreach (Character _character in SingletonManager<CharacterManager>.Instance.allCharacters.ToArray())
            {
                if (_character.CharacterId == characterEntity.Character.CharacterId)
                {
                    SingletonManager<CharacterManager>.Instance.allCharacters.Remove(_character);
                    break;
                }
            }

            // The GameObject is destroyed only after every list reference has been dropped.
            Destroy(characterEntity.gameObject);

            UpdateAllResourcePanels();
            selectionBlocker.SetActive(false);
        }

		/// <summary>
		/// Moves the selected crew to the inventory by asking the server to move it to room 0. It
		/// refuses crews owned by another ship, and refuses the last crew on the ship. The wait
		/// panel stays up until MoveCharacterComplete handles the reply.
		/// </summary>
		public void StoreCharacterToInventory()
        {
			CharacterEntity characterEntity = selectedObject.GetComponent<CharacterEntity>();

            // can't store crew that donated to you
            if (characterEntity.Character.OwnerShipId != gameManager.playerShipEntity.ship.ShipId)
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), localizationManager.GetLocalizedText("You can't remove this crew as it belongs to another player."), true);
                return;
            }

            //The last crew member on the board
            if(gameManager.playerShipEntity.ship.TotalCrewInShip == 1)
            {
                ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), localizationManager.GetLocalizedText("You need to keep at least one crew on your ship to keep it safe and running!"), true);
                return;
            }

			ShowWaitPanel(localizationManager.GetLocalizedText("Please wait..."));
            Action<ServerMessage> onCompleted = delegate (ServerMessage error)
            {
                MoveCharacterComplete(error, characterEntity);
			};
            SingletonManager<CharacterManager>.Instance.MoveCharacterToRoom(characterEntity.Character.CharacterId, 0, onCompleted);
		}

        /// <summary>
        /// Handles the reply to a store request. On success the crew is stored locally, deselected
        /// without a position reset, and animated over 1 s into the inventory icon, shrinking to
        /// 0.1 scale. On failure only the server's message is shown.
        /// </summary>
        public void MoveCharacterComplete(ServerMessage error, CharacterEntity characterEntity)
        {
            CloseWaitPanel();
			if(error == null)
            {
				SingletonManager<SoundManager>.Instance.PlaySound("Rooms_removed.wav", default(Vector3));
				characterEntity.StopWander();
				
				SingletonManager<CharacterManager>.Instance.StoreCharacter(characterEntity, gameManager.playerShipEntity.ship);

				DeselectCrew(false);
				StartCoroutine(AnimateCrewToInventory(characterInventoryIcon, characterEntity, 1, 0.1f, 1.5f));

				UpdateStatusPanel();
				UpdateResourcePanel();
			}
			else
            {
				ShowPopupPanel(localizationManager.GetLocalizedText("Oops"), error.Message, true);
			}
		}
	}
}
