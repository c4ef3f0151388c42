/*
 * Runs the menu for a ship room that makes missiles or craft. It lists the items the selected room
 * may build and shows that room's build queue with a rush price. From it the player can add,
 * cancel and rush queue entries, or open a stats panel for one item. SwitchAmmoCraftingRoom picks
 * the room, and UpdateAmmoCraftingMenu rebuilds every label from the ship's item list and room
 * data, caching the queue and storage totals that CraftItem checks. Queue edits change the local
 * room and resources at once, and are sent to the server only after a 0.5 second quiet period, so
 * quick taps or held buttons become one request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

namespace PixelStarships
{
    public class AmmoCraftingMenuPanel : MenuPanel
    {
        /// <summary>
        /// Holds the first instance to wake; Awake sets up sprites only for that instance, and
        /// ShowMenu destroys any other instance instead of showing it.
        /// </summary>
        private static GameObject singletonObject;

        public GameObject ammoCraftingMenuMainPanel;
        public GameObject ammoCraftingMenuInfoPanel;
        public GameObject ammoCraftingMenuPageLeftButton;
        public GameObject ammoCraftingMenuPageRightButton;
        public GameObject ammoCraftingMenuRushButton;
        public GameObject ammoCraftingMenuRushCostIcon;
        public Text ammoCraftingMenuRushCostText;
        public Text ammoCraftingMenuRushTimeText;
        /// <summary>
        /// One row per distinct item design in the room's queue; each row object needs an
        /// AmmoCraftingQueue component and a Button.
        /// </summary>
        public GameObject[] ammoCraftingMenuBuildItems;
        /// <summary>
        /// The selection arrays are read in parallel by slot index, and
        /// ammoCraftingMenuSelectionButtons sets the slot count. Every other selection array must
        /// therefore be at least that long, and slot i in each belongs to the same item.
        /// </summary>
        public GameObject[] ammoCraftingMenuSelectionButtons;
        public GameObject[] ammoCraftingMenuSelectionInfoIcons;
        public Text[] ammoCraftingMenuSelectionNameTexts;
        public GameObject[] ammoCraftingMenuSelectionItemIcons;
        public GameObject[] ammoCraftingMenuSelectionCostIcons;
        public Text[] ammoCraftingMenuSelectionCostTexts;
        public Text[] ammoCraftingMenuSelectionStoredTexts;
        public Text ammoCraftingMenuBuildInfoText;
        public GameObject ammoCraftingMenuInfoItemIconFrame;
        public GameObject ammoCraftingMenuInfoItemIcon;
        public Text ammoCraftingMenuInfoNameText;
        public GameObject ammoCraftingMenuInfoCostIcon;
        public Text ammoCraftingMenuInfoCostText;
        public Text ammoCraftingMenuInfoSpaceText;
        public Text ammoCraftingMenuInfoDescriptionText;
        public GameObject ammoCraftingMenuInfoSystemDamageBar;
        public GameObject ammoCraftingMenuInfoSystemDamageTitle;
        public Text ammoCraftingMenuInfoSystemDamageText;
        public GameObject ammoCraftingMenuInfoHullDamageBar;
        public GameObject ammoCraftingMenuInfoHullDamageTitle;
        public Text ammoCraftingMenuInfoHullDamageText;
        public GameObject ammoCraftingMenuInfoCrewDamageBar;
        public GameObject ammoCraftingMenuInfoCrewDamageTitle;
        public Text ammoCraftingMenuInfoCrewDamageText;
        public GameObject ammoCraftingMenuInfoEMPBar;
        public GameObject ammoCraftingMenuInfoEMPTitle;
        public Text ammoCraftingMenuInfoEMPText;
        public GameObject ammoCraftingMenuInfoIncendiaryBar;
        public GameObject ammoCraftingMenuInfoIncendiaryTitle;
        public Text ammoCraftingMenuInfoIncendiaryText;
        public GameObject ammoCraftingMenuInfoBuildTimeBar;
        public GameObject ammoCraftingMenuInfoBuildTimeTitle;
        public Text ammoCraftingMenuInfoBuildTimeText;
        /// <summary>
        /// The room whose menu is shown. It must carry a RoomEntity, since every method reads it
        /// through GetComponent, and paging in SwitchAmmoCraftingRoom replaces it.
        /// </summary>
        public GameObject selectedRoom;

        /// <summary>
        /// Debounce for queue additions: each addition resets the timer to 0.5 seconds, and
        /// ItemCraftingPurchaseTimer sends the queue once it runs out. purchaseRoomEntity records
        /// which room the pending send belongs to.
        /// </summary>
        private float purchaseDelayTimer = 0;
        private RoomEntity purchaseRoomEntity;
        /// <summary>
        /// Debounce for cancellations, tied to the design id in cancelItemDesignId; canceling makes
        /// overlapping ItemCraftingCancelTimer runs wait their turn.
        /// </summary>
        private float cancelDelayTimer = 0;
        private int cancelItemDesignId = 0;
        private DateTime cancelStartDate;
        private bool canceling = false;
        /// <summary>
        /// Set while a craft or cancel button is held down; each hold coroutine keeps repeating
        /// only while its flag stays true.
        /// </summary>
        private bool craftingPointerDown = false;
        private bool cancelPointerDown = false;
        private Coroutine craftingHoldCoroutine;
        private Coroutine cancelHoldCoroutine;
        /// <summary>
        /// Totals cached by UpdateAmmoCraftingMenu, in item space units. CraftItem reads them, so
        /// they reflect the last refresh and not live values.
        /// </summary>
        private int totalStorageUsed = 0;
        private int totalQueue = 0;
        private int maxStorage = 0;
        private int maxQueue = 0;

        protected override void Awake()
        {
            // Only the first instance registers itself and runs base.Awake and the sprite setup; a
            // later instance skips everything here.
            if (singletonObject == null)
            {
                singletonObject = gameObject;
                base.Awake();

                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuRushCostIcon, "iconCash");
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuRushButton, "drawingButton", true, Image.Type.Sliced);

                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuPageLeftButton, "arrowEnemy");
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuPageRightButton, "arrowEnemy");

                // Each queue row and selection button gets a normal sprite, then a pressed sprite
                // for its Button's pressed state, so every object must have a Button component.
                for (int ii = 0; ii < ammoCraftingMenuBuildItems.Length; ii++)
                {
                    Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuBuildItems[ii], "buttonManufactureQueue");
                }
                Sprite pressedSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("buttonManufactureQueueClick");
                for (int ii = 0; ii < ammoCraftingMenuBuildItems.Length; ii++)
                {
                    Singleton<SharedManager>.Instance.SetImageSpriteStates(ammoCraftingMenuBuildItems[ii].GetComponent<Button>(), pressedSprite, null);
                }

                for (int ii = 0; ii < ammoCraftingMenuSelectionButtons.Length; ii++)
                {
                    Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuSelectionButtons[ii], "buttonManufacture");
                }
                pressedSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("buttonManufactureClick");
                for (int ii = 0; ii < ammoCraftingMenuSelectionButtons.Length; ii++)
                {
                    Singleton<SharedManager>.Instance.SetImageSpriteStates(ammoCraftingMenuSelectionButtons[ii].GetComponent<Button>(), pressedSprite, null);
                }

                // All six stat bars share one bar sprite; ShowAmmoCraftingSelectionInfoPanel sets
                // their fill amounts per item.
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoItemIconFrame, "infoMissileFrame");
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoSystemDamageBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoHullDamageBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoCrewDamageBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoEMPBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoIncendiaryBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);
                Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuInfoBuildTimeBar, "infoMissileFrameBar", false, Image.Type.Sliced, true);

                for (int ii = 0; ii < ammoCraftingMenuSelectionInfoIcons.Length; ii++)
                {
                    Singleton<SharedManager>.Instance.SetSpriteKey(ammoCraftingMenuSelectionInfoIcons[ii], "infoMissileInfoButton");
                }
            }
        }

        public override void ShowMenu()
        {
            // A non-registered instance destroys itself here instead of showing.
            if (singletonObject == gameObject)
            {
                // A mod of 0 keeps the current room and plays no click, but still runs the full
                // refresh.
                SwitchAmmoCraftingRoom(0);

                ammoCraftingMenuMainPanel.SetActive(true);
                ammoCraftingMenuInfoPanel.SetActive(false);
                subBackground.SetActive(false);
                mainBackground.SetActive(true);
                // Starts the half-second rush price refresh; the loop ends at its first check
                // after the panel's object is inactive in the hierarchy.
                StartCoroutine(AmmoCraftingQueueRushUpdate());
                base.ShowMenu();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Returns from the info panel to the list. It differs from ShowMenu by playing a click and
        /// by not starting another rush coroutine.
        /// </summary>
        public void ShowAmmoCraftingMainMenu()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);
            SwitchAmmoCraftingRoom(0);
            ammoCraftingMenuMainPanel.SetActive(true);
            ammoCraftingMenuInfoPanel.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the whole main panel for selectedRoom: selection slots, the storage and queue
        /// totals, the queue rows, the rush price and the limit text. It then asks rooms of the
        /// same type to recheck their notifications. CraftItem relies on the totals this leaves
        /// behind.
        /// </summary>
        public void UpdateAmmoCraftingMenu()
        {
            RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();
            List<Item> validMissiles = new List<Item>();
            // An item is buildable here when its type matches the room's manufacture type, its
            // minimum room level is at or below the room's level, and its rank equals the room's
            // item rank. Its research must also be none (id 0) or completed. The list keeps the
            // ship's item order, and CraftItem and the info panel rebuild it the same way, so a
            // slot index maps to the same item only while that order holds.
            foreach (Item item in gameManager.playerShipEntity.ship.itemList.ToArray())
            {
                if (item.ItemDesign.ItemType == selectedRoomEntity.room.RoomDesign.ManufactureType &&
                    item.ItemDesign.MinRoomLevel <= selectedRoomEntity.room.RoomDesign.Level &&
                    item.ItemDesign.Rank == selectedRoomEntity.room.RoomDesign.ItemRank)
                {
                    if (item.ItemDesign.RequiredResearchDesignId == 0 ||
                        (item.ItemDesign.RequiredResearch != null && item.ItemDesign.RequiredResearch.ResearchState == ResearchState.Completed))
                    {
                        validMissiles.Add(item);
                    }
                }
            }

            // More than six valid items only logs a warning. Items past the number of selection
            // buttons are neither shown nor counted in totalStorageUsed.
            if (validMissiles.Count > 6)
            {
                Debug.LogWarning("Error: Valid Missiles more than 6!");
            }

            // Totals restart from zero on each refresh; if the queue is empty, totalQueue stays 0.
            totalStorageUsed = 0;
            totalQueue = 0;
            maxStorage = 0;
            maxQueue = 0;
            foreach (Room room in gameManager.playerShipEntity.ship.Rooms.ToArray())
            {
                // Limits add up across every placed room (status neither Inventory nor None) with
                // the same item rank and manufacture type. Two such rooms with capacity 10 each
                // give maxStorage 20.
                if (room.RoomStatus != RoomStatus.Inventory && room.RoomStatus != RoomStatus.None)
                {
                    if (room.RoomDesign.ItemRank == selectedRoomEntity.room.RoomDesign.ItemRank && room.RoomDesign.ManufactureType == selectedRoomEntity.room.RoomDesign.ManufactureType)
                    {
                        maxStorage += room.RoomDesign.Capacity;
                        maxQueue += room.RoomDesign.ManufactureCapacity;
                        // Each matching room's queue is updated before this room's queue is read
                        // below.
                        room.UpdateManufactureQueue();
                    }
                }
            }

            for (int ii = 0; ii < ammoCraftingMenuSelectionButtons.Length; ii++)
            {
                if (ii < validMissiles.Count)
                {
                    // A positive gas cost shows the fuel icon and gas price; otherwise the mineral
                    // price is shown, so an item with both costs displays only its gas.
                    if (validMissiles[ii].ItemDesign.GasCost > 0)
                    {
                        Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuSelectionCostIcons[ii].GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconFuel"));
                        ammoCraftingMenuSelectionCostTexts[ii].text = validMissiles[ii].ItemDesign.GasCost.ToString();
                    }
                    else
                    {
                        Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuSelectionCostIcons[ii].GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconMineral"));
                        ammoCraftingMenuSelectionCostTexts[ii].text = validMissiles[ii].ItemDesign.MineralCost.ToString();
                    }
                    ammoCraftingMenuSelectionStoredTexts[ii].text = validMissiles[ii].Quantity.ToString();
                    ammoCraftingMenuSelectionNameTexts[ii].text = validMissiles[ii].ItemDesign.ItemDesignName;
                    ammoCraftingMenuSelectionButtons[ii].SetActive(true);
                    Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuSelectionItemIcons[ii].GetComponent<Image>(), validMissiles[ii].ItemDesign.ImageSprite);

                    // Stored space is item space times quantity: space 2 with 5 stored adds 10.
                    totalStorageUsed += validMissiles[ii].ItemDesign.ItemSpace * validMissiles[ii].Quantity;
                }
                else
                {
                    ammoCraftingMenuSelectionButtons[ii].SetActive(false);
                }
            }

            titleText.text = selectedRoomEntity.room.RoomDesign.RoomShortName;
            // Storage also counts items already queued for this room design, so queued and stored
            // items share maxStorage.
            totalStorageUsed += gameManager.playerShipEntity.ship.GetTotalItemsQueuedByRoomDesign(selectedRoomEntity.room.RoomDesign);

            // A non-empty id string means the room has something queued.
            if (selectedRoomEntity.room.ManufactureItemDesignIds != string.Empty)
            {
                // Distinct queued design ids in first-appearance order: a queue of A, A, B gives
                // rows for A then B. CancelCraftingQueueItem rebuilds this same list, so row i and
                // cancel index i agree.
                List<int> queuedItemDesignIds = new List<int>();
                foreach (int id in selectedRoomEntity.room.ManufactureItemDesignIdQueue.ToArray())
                {
                    if (!queuedItemDesignIds.Contains(id))
                    {
                        queuedItemDesignIds.Add(id);
                    }
                }
                ammoCraftingMenuRushButton.SetActive(true);
                for (int ii = 0; ii < ammoCraftingMenuBuildItems.Length; ii++)
                {
                    if (ii < queuedItemDesignIds.Count)
                    {
                        AmmoCraftingQueue queue = ammoCraftingMenuBuildItems[ii].GetComponent<AmmoCraftingQueue>();
                        queue.room = selectedRoomEntity.room;
                        // When a row's build finishes, the whole menu is refreshed.
                        queue.finishAction = () =>
                        {
                            UpdateAmmoCraftingMenu();
                        };
                        queue.UpdateBar();
                        queue.UpdateUI();
                        ammoCraftingMenuBuildItems[ii].SetActive(true);
                    }
                    else
                    {
                        ammoCraftingMenuBuildItems[ii].SetActive(false);
                    }
                }
                // Rush time is each distinct design's build time times its queued count, minus the
                // time already spent on the item in progress. Example: A takes 60 with 2 queued, B
                // takes 30 with 1 queued, and the current A has 20 left, giving 120 + 30 − (60 −
                // 20) = 110.
                double rushCost = 0;
                foreach (int itemDesignId in queuedItemDesignIds.ToArray())
                {
                    ItemDesign manufactureItemDesign = SingletonManager<ItemManager>.Instance.GetItemDesignByID(itemDesignId);
                    int manufactureItemCount = selectedRoomEntity.room.GetManufactureItemCount(itemDesignId);
                    rushCost += manufactureItemDesign.BuildTime * manufactureItemCount;
                    // Queue usage is item space times count per design: 2 queued of space 3 adds
                    // 6.
                    totalQueue += manufactureItemDesign.ItemSpace * manufactureItemCount;
                }
                // This needs ManufactureItem to be set whenever the id string is non-empty.
                rushCost -= (selectedRoomEntity.room.ManufactureItem.ItemDesign.BuildTime - selectedRoomEntity.room.ManufactureTimeRemaining);

                // The remaining time converts to a price; the displayed time is truncated to an
                // int.
                int price = Singleton<SharedManager>.Instance.GetSpeedUpCostWithConstructionTime(rushCost);
                ammoCraftingMenuRushCostText.text = price.ToString();
                ammoCraftingMenuRushTimeText.text = Singleton<SharedManager>.Instance.ConvertTimeToString((int)rushCost, TimeFormat.NoSuffix);
            }
            else
            {
                // An empty queue hides the rush button and every queue row.
                ammoCraftingMenuRushButton.SetActive(false);
                for (int ii = 0; ii < ammoCraftingMenuBuildItems.Length; ii++)
                {
                    ammoCraftingMenuBuildItems[ii].SetActive(false);
                }
            }

            // The localized template is looked up by its English text and then filled with queue
            // used/limit and storage used/limit.
            ammoCraftingMenuBuildInfoText.text = string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Queue limit: {0}/{1}, Storage limit: {2}/{3}"), totalQueue, maxQueue, totalStorageUsed, maxStorage);


            // Every room entity of the selected room's type rechecks its notifications, so badges
            // on sibling rooms follow the new state.
            foreach (RoomEntity buildRoomEntity in gameManager.playerShipEntity.roomEntities.ToArray())
            {
                if (buildRoomEntity.room != null)
                {
                    if (buildRoomEntity.room.RoomDesign.RoomType == selectedRoomEntity.room.RoomDesign.RoomType)
                    {
                        buildRoomEntity.CheckNotifications();
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the rush price and time every 0.5 seconds with the same formula as
        /// UpdateAmmoCraftingMenu, so the shown time counts down. It leaves the rows and totals
        /// untouched.
        /// </summary>
        public IEnumerator AmmoCraftingQueueRushUpdate()
        {
            while (gameObject.activeInHierarchy)
            {
                RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();
                if (selectedRoomEntity.room.ManufactureItemDesignIds != string.Empty)
                {
                    List<int> queuedItemDesignIds = new List<int>();
                    foreach (int id in selectedRoomEntity.room.ManufactureItemDesignIdQueue.ToArray())
                    {
                        if (!queuedItemDesignIds.Contains(id))
                        {
                            queuedItemDesignIds.Add(id);
                        }
                    }
                    double rushCost = 0;
                    foreach (int itemDesignId in queuedItemDesignIds.ToArray())
                    {
                        rushCost += SingletonManager<ItemManager>.Instance.GetItemDesignByID(itemDesignId).BuildTime * selectedRoomEntity.room.GetManufactureItemCount(itemDesignId);
                    }
                    rushCost -= (selectedRoomEntity.room.ManufactureItem.ItemDesign.BuildTime - selectedRoomEntity.room.ManufactureTimeRemaining);

                    int price = Singleton<SharedManager>.Instance.GetSpeedUpCostWithConstructionTime(rushCost);
                    ammoCraftingMenuRushCostText.text = price.ToString();
                    ammoCraftingMenuRushTimeText.text = Singleton<SharedManager>.Instance.ConvertTimeToString((int)rushCost, TimeFormat.NoSuffix);
                }

                // A half-second pause between updates keeps the cost lookups off every frame.
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Moves the selection mod steps through the ship's crafting rooms, wrapping at either end,
        /// then refreshes the menu. A mod of 0 re-selects the current room.
        /// </summary>
        public void SwitchAmmoCraftingRoom(int mod)
        {
            if (mod != 0)
            {
                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);
            }

            // Candidates are rooms that exist, have a status other than None, and make Craft or
            // Missile items; unlike the capacity loop, this list does not exclude Inventory
            // status.
            List<RoomEntity> craftingRoomEntities = new List<RoomEntity>();
            foreach (RoomEntity rEntity in gameManager.playerShipEntity.roomEntities.ToArray())
            {
                if (rEntity.room != null && rEntity.room.RoomStatus != RoomStatus.None)
                {
                    if (rEntity.room.RoomDesign.ManufactureType == ItemType.Craft || rEntity.room.RoomDesign.ManufactureType == ItemType.Missile)
                    {
                        craftingRoomEntities.Add(rEntity);
                    }
                }
            }
            // Paging arrows appear only when there is another room to page to.
            if (craftingRoomEntities.Count > 1)
            {
                ammoCraftingMenuPageLeftButton.SetActive(true);
                ammoCraftingMenuPageRightButton.SetActive(true);
            }
            else
            {
                ammoCraftingMenuPageLeftButton.SetActive(false);
                ammoCraftingMenuPageRightButton.SetActive(false);
            }
            for (int ii = 0; ii < craftingRoomEntities.Count; ii++)
            {
                if (craftingRoomEntities[ii].room.RoomId == selectedRoom.GetComponent<RoomEntity>().room.RoomId)
                {
                    // The index wraps once in each direction. With 3 rooms, ii 2 and mod +1 gives
                    // 3 − 3 = 0, while ii 0 and mod −1 gives 3 + (−1) = 2. If selectedRoom is not
                    // in the list, nothing changes and the camera is not refocused.
                    selectedRoom = craftingRoomEntities[(ii + mod >= 0) ? (((ii + mod) < craftingRoomEntities.Count) ? (ii + mod) : (ii + mod - craftingRoomEntities.Count)) : (craftingRoomEntities.Count + (ii + mod))].gameObject;
                    gameManager.SetFocusTarget(selectedRoom, true);
                    break;
                }
            }
            UpdateAmmoCraftingMenu();
        }

        /// <summary>
        /// Repeated presses while held are ignored. The flag blocks a second hold coroutine, so
        /// only one repeat loop runs.
        /// </summary>
        public void OnPointerDownCraftItem(int index)
        {
            if (!craftingPointerDown)
            {
                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);
                craftingPointerDown = true;
                craftingHoldCoroutine = StartCoroutine(CraftItemHoldCoroutine(index));
            }
        }

        /// <summary>
        /// The first repeat comes only after 0.3 seconds of holding, and then one more CraftItem
        /// call every 0.3 seconds until release.
        /// </summary>
        public IEnumerator CraftItemHoldCoroutine(int index)
        {
            yield return new WaitForSeconds(0.3f);
            while (craftingPointerDown)
            {
                CraftItem(index);
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Stops the repeat started by OnPointerDownCraftItem; a release without a matching press
        /// does nothing.
        /// </summary>
        public void OnPointerUpCraftItem(int index)
        {
            if (craftingPointerDown)
            {
                craftingPointerDown = false;
                StopCoroutine(craftingHoldCoroutine);
            }
        }

        /// <summary>
        /// Queues one of the slot's item if there is room, paying directly when both resources
        /// suffice. Otherwise it offers to buy the missing resource with starbux and queues the
        /// item after the purchase.
        /// </summary>
        public void CraftItem(int index)
        {
            Debug.LogWarning("Craft Item " + index + " Clicked");
            RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();
            List<Item> validMissiles = new List<Item>();
            foreach (Item item in gameManager.playerShipEntity.ship.itemList.ToArray())
            {
                if (item.ItemDesign.ItemType == selectedRoomEntity.room.RoomDesign.ManufactureType &&
                    item.ItemDesign.MinRoomLevel <= selectedRoomEntity.room.RoomDesign.Level &&
                    item.ItemDesign.Rank == selectedRoomEntity.room.RoomDesign.ItemRank)
                {
                    if (item.ItemDesign.RequiredResearchDesignId == 0 ||
                        (item.ItemDesign.RequiredResearch != null && item.ItemDesign.RequiredResearch.ResearchState == ResearchState.Completed))
                    {
                        validMissiles.Add(item);
                    }
                }
            }

            // index must be below the rebuilt list's count, or the list indexer throws.
            Item selectedItem = validMissiles[index];

            // The space check uses the totals from the last UpdateAmmoCraftingMenu call. With
            // maxQueue 10, totalQueue 8 and item space 3, 11 > 10, so it returns silently.
            if (totalQueue + selectedItem.ItemDesign.ItemSpace > maxQueue || totalStorageUsed + selectedItem.ItemDesign.ItemSpace > maxStorage)
            {
                // Insufficient space
                return;
            }
            // Both costs must be covered at once to skip the purchase dialog.
            if (selectedItem.ItemDesign.MineralCost <= gameManager.playerShipEntity.ship.TotalMinerals && selectedItem.ItemDesign.GasCost <= gameManager.playerShipEntity.ship.TotalGas)
            {
                AddItemToCraftingQueue(selectedItem, selectedItem.ItemDesign.MineralCost, selectedItem.ItemDesign.GasCost);
            }
            else
            {
                int leftoverCost = 0;
                int starbuxCost = 0;
                System.Action<ServerMessage> successAction;
                // Any item with a mineral cost takes the mineral path, even when gas is the
                // resource that is short. Example: cost 100 with 70 held gives leftoverCost 30.
                if (selectedItem.ItemDesign.MineralCost > 0)
                {
                    // Not enough minerals
                    leftoverCost = (selectedItem.ItemDesign.MineralCost - gameManager.playerShipEntity.ship.TotalMinerals);
                    starbuxCost = Singleton<SharedManager>.Instance.GetStarbuxRequiredToPurchaseResources(leftoverCost);

                    successAction = error => {
                        // After a successful purchase, the ship's mineral total as read when this
                        // callback runs is deducted, and gas is not charged.
                        AddItemToCraftingQueue(selectedItem, gameManager.playerShipEntity.ship.TotalMinerals, 0, error);
                    };
                    uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Not enough resources"),
                        string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Acquire {0} {1} using {2} {3}?"), leftoverCost, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Minerals"), starbuxCost, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Starbux")),
                        () => {
                            // Add minerals
                            uiManager.ConvertStarbuxToResource(gameManager.playerShipEntity.ship.MineralItem, leftoverCost, starbuxCost, successAction);
                        });
                }
                else
                {
                    // Not enough gas
                    leftoverCost = (selectedItem.ItemDesign.GasCost - gameManager.playerShipEntity.ship.TotalGas);
                    starbuxCost = Singleton<SharedManager>.Instance.GetStarbuxRequiredToPurchaseResources(leftoverCost);

                    successAction = error => {
                        // Mirrors the mineral path, deducting the gas total read at callback time
                        // and no minerals.
                        AddItemToCraftingQueue(selectedItem, 0, gameManager.playerShipEntity.ship.TotalGas, error);
                    };
                    uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Not enough resources"),
                        string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Acquire {0} {1} using {2} {3}?"), leftoverCost, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Gas"), starbuxCost, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Starbux")),
                        () => {
                            // Add gas
                            uiManager.ConvertStarbuxToResource(gameManager.playerShipEntity.ship.GasItem, leftoverCost, starbuxCost, successAction);
                        });
                }
            }
        }

        /// <summary>
        /// A null error means the caller's purchase (if any) succeeded. The item is then queued
        /// locally, its costs are deducted, and a debounced server send is scheduled. A non-null
        /// error only shows its message.
        /// </summary>
        public void AddItemToCraftingQueue(Item item, int mineralCost = 0, int gasCost = 0, ServerMessage error = null)
        {
            if (error == null)
            {
                Debug.LogWarning("Adding " + item.ItemDesign.ItemDesignName + " to crafting queue");

                RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();
                // Resources are deducted locally before the server hears of the change;
                // UpdateCraftingComplete handles a later failure.
                gameManager.playerShipEntity.ship.TotalMinerals -= mineralCost;
                gameManager.playerShipEntity.ship.TotalGas -= gasCost;

                List<int> itemDesignIdQueue = selectedRoomEntity.room.ManufactureItemDesignIdQueue;
                // The first item in an empty queue also stamps the production start time, shifted
                // by the user's server time offset.
                if (selectedRoomEntity.room.ManufactureItemDesignIds == string.Empty)
                {
                    itemDesignIdQueue.Add(item.ItemDesignId);

                    selectedRoomEntity.room.ManufactureStartDate = DateTime.UtcNow.Add(SingletonManager<UserManager>.Instance.user.serverTimeDiff);
                }
                else
                {
                    // A new copy goes just before the first existing copy of its design, keeping
                    // copies grouped. Adding A to A, B gives A, A, B; adding C appends it, giving
                    // A, A, B, C.
                    bool isAdded = false;
                    for (int ii = 0; ii < itemDesignIdQueue.Count; ii++)
                    {
                        int itemDesignId = itemDesignIdQueue[ii];
                        if (itemDesignId == item.ItemDesignId)
                        {
                            itemDesignIdQueue.Insert(ii, item.ItemDesignId);
                            isAdded = true;
                            break;
                        }
                    }
                    if (!isAdded)
                    {
                        itemDesignIdQueue.Add(item.ItemDesignId);
                    }
                }
                selectedRoomEntity.room.ManufactureItemDesignIdQueue = itemDesignIdQueue;
                // If no send is pending for this room, a new timer coroutine starts; otherwise the
                // timer is reset, so a burst of taps sends once, 0.5 seconds after the last.
                if (purchaseDelayTimer <= 0 || purchaseRoomEntity != selectedRoomEntity)
                {
                    purchaseDelayTimer = 0.5f;
                    purchaseRoomEntity = selectedRoomEntity;
                    StartCoroutine(ItemCraftingPurchaseTimer(selectedRoomEntity));
                }
                else
                {
                    purchaseDelayTimer = 0.5f;
                }

                UpdateAmmoCraftingMenu();

                // The selection blocker is cleared after queuing.
                uiManager.UpdateResourcePanel();
                uiManager.selectionBlocker.SetActive(false);
            }
            else
            {
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message, true);
            }
        }

        /// <summary>
        /// Counts purchaseDelayTimer down one frame at a time, so resets made during the wait
        /// extend it.
        /// </summary>
        public IEnumerator ItemCraftingPurchaseTimer(RoomEntity roomEntity)
        {
            while (purchaseDelayTimer > 0)
            {
                yield return null;
                purchaseDelayTimer -= Time.deltaTime;
            }
            
            // The room's full current queue and start date are sent, not a single addition, so one
            // request covers every change made during the wait.
            SingletonManager<RoomManager>.Instance.BuyMissile(roomEntity.room.RoomId, roomEntity.room.ManufactureItemDesignIds, roomEntity.room.ManufactureStartDateString, error =>
            {
                UpdateCraftingComplete(error);
            });
        }

        /// <summary>
        /// Same hold pattern as crafting, using the cancel flag and coroutine.
        /// </summary>
        public void OnPointerDownCancelItem(int index)
        {
            if (!cancelPointerDown)
            {
                SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);
                cancelPointerDown = true;
                cancelHoldCoroutine = StartCoroutine(CancelItemHoldCoroutine(index));
            }
        }

        /// <summary>
        /// The first repeat comes after 0.3 seconds of holding, then one more cancel every 0.3
        /// seconds until release.
        /// </summary>
        public IEnumerator CancelItemHoldCoroutine(int index)
        {
            yield return new WaitForSeconds(0.3f);
            while (cancelPointerDown)
            {
                CancelCraftingQueueItem(index);
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Stops the cancel repeat; CancelCraftingQueueItem also calls it once a row empties.
        /// </summary>
        public void OnPointerUpCancelItem(int index)
        {
            if (cancelPointerDown)
            {
                cancelPointerDown = false;
                StopCoroutine(cancelHoldCoroutine);
            }
        }

        /// <summary>
        /// Removes one queued copy of the design shown in row index, refunds that design's full
        /// mineral and gas cost, and schedules a debounced server send. An index past the distinct
        /// rows does nothing.
        /// </summary>
        public void CancelCraftingQueueItem(int index)
        {
            RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();

            List<int> queuedItemDesignIds = new List<int>();
            foreach (int id in selectedRoomEntity.room.ManufactureItemDesignIdQueue.ToArray())
            {
                if (!queuedItemDesignIds.Contains(id))
                {
                    queuedItemDesignIds.Add(id);
                }
            }
            if (index < queuedItemDesignIds.Count)
            {
                List<int> itemDesignIdQueue = selectedRoomEntity.room.ManufactureItemDesignIdQueue;

                foreach (int itemDesignId in itemDesignIdQueue.ToArray())
                {
                    if (itemDesignId == queuedItemDesignIds[index])
                    {
                        // A new design, or an expired timer, starts a fresh cancel timer. Another
                        // cancel of the same design inside the window just resets the timer to
                        // 0.5.
                        if (cancelItemDesignId != itemDesignId || cancelDelayTimer <= 0)
                        {
                            cancelItemDesignId = itemDesignId;
                            cancelDelayTimer = 0;

                            StartCoroutine(ItemCraftingCancelTimer(selectedRoomEntity, itemDesignId, Singleton<SharedManager>.Instance.CurrentTime()));
                        }
                        else
                        {
                            cancelDelayTimer = 0.5f;
                        }

                        // List.Remove takes out the first matching copy only.
                        itemDesignIdQueue.Remove(itemDesignId);


                        ItemDesign manufactureItemDesign = SingletonManager<ItemManager>.Instance.GetItemDesignByID(itemDesignId);

                        // The refund is the full design cost, whether or not that copy had started
                        // building.
                        gameManager.playerShipEntity.ship.TotalMinerals += manufactureItemDesign.MineralCost;
                        gameManager.playerShipEntity.ship.TotalGas += manufactureItemDesign.GasCost;

                        break;
                    }
                }
                selectedRoomEntity.room.ManufactureItemDesignIdQueue = itemDesignIdQueue;

                // Once no copies of that design remain, the hold repeat stops; otherwise the next
                // design would move into this row and be cancelled too.
                if (selectedRoomEntity.room.GetManufactureItemCount(queuedItemDesignIds[index]) == 0)
                {
                    OnPointerUpCancelItem(index);
                }

                UpdateAmmoCraftingMenu();
                uiManager.UpdateResourcePanel();
            }
        }

        /// <summary>
        /// Waits for any earlier run to finish, then holds 0.5 seconds (extended by resets) before
        /// sending the room's queue.
        /// </summary>
        public IEnumerator ItemCraftingCancelTimer(RoomEntity roomEntity, int thisItemDesignId, DateTime cancelDate)

        {
            // canceling makes overlapping runs wait one after another.
            while (canceling)
            {
                yield return null;
            }
            canceling = true;

            // This wait starts counting from here, so cancels made meanwhile push the send back.
            cancelDelayTimer = 0.5f;

            while (cancelDelayTimer > 0)
            {
                yield return null;
                cancelDelayTimer -= Time.deltaTime;
            }

            // The queue string is read when the request is made, so it carries every cancellation
            // made during the wait.
            SingletonManager<RoomManager>.Instance.BuyMissile(roomEntity.room.RoomId, roomEntity.room.ManufactureItemDesignIds, roomEntity.room.ManufactureStartDateString,  error =>
            {
                UpdateCraftingComplete(error);
            });

            // The flag clears right after the request is issued, not when its callback returns.
            canceling = false;
        }

        /// <summary>
        /// Both the purchase and the cancel sends report here. On error a popup appears, and
        /// closing it loads "LoadingScene"; the local queue and resource changes were already
        /// applied before the request.
        /// </summary>
        public void UpdateCraftingComplete(ServerMessage error)
        {
            if (error != null)
            {
                uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message, true, delegate
                {
                    uiManager.GoToScene("LoadingScene");
                });
            }
        }

        /// <summary>
        /// Finishes the whole queue at once for a starbux price using the same rush formula. It
        /// tells the server, then applies the result locally by paying, adding the built items to
        /// the ship, and emptying the queue.
        /// </summary>
        public void RushCraftingQueue()
        {
            RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();

            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);
            if (selectedRoomEntity.room.ManufactureItemDesignIds != string.Empty)
            {
                List<int> queuedItemDesignIds = new List<int>();
                foreach (int id in selectedRoomEntity.room.ManufactureItemDesignIdQueue.ToArray())
                {
                    if (!queuedItemDesignIds.Contains(id))
                    {
                        queuedItemDesignIds.Add(id);
                    }
                }
                double rushCost = 0;
                foreach (int itemDesignId in queuedItemDesignIds.ToArray())
                {
                    rushCost += SingletonManager<ItemManager>.Instance.GetItemDesignByID(itemDesignId).BuildTime * selectedRoomEntity.room.GetManufactureItemCount(itemDesignId);
                }
                rushCost -= (selectedRoomEntity.room.ManufactureItem.ItemDesign.BuildTime - selectedRoomEntity.room.ManufactureTimeRemaining);

                int price = Singleton<SharedManager>.Instance.GetSpeedUpCostWithConstructionTime(rushCost);
                // The price is checked against the user's credits before anything changes; if
                // short, the insufficient-starbux dialog opens instead.
                if (price <= SingletonManager<UserManager>.Instance.user.Credits)
                {
                    SingletonManager<RoomManager>.Instance.RushMissileBuild(selectedRoomEntity.room.RoomId);
                    SingletonManager<UserManager>.Instance.user.Credits -= price;
                    // Counts are added while the room still holds its queue, before the id string
                    // is cleared below; each queued design must already exist in the ship's item
                    // list.
                    foreach (int itemDesignId in queuedItemDesignIds.ToArray())
                    {
                        gameManager.playerShipEntity.ship.GetItemByItemDesignId(itemDesignId).Quantity += selectedRoomEntity.room.GetManufactureItemCount(itemDesignId);
                    }
                    // The start time is reset and the queue emptied, so the refresh hides the rush
                    // button and rows.
                    selectedRoomEntity.room.ManufactureStartDate = DateTime.UtcNow.Add(SingletonManager<UserManager>.Instance.user.serverTimeDiff);
                    selectedRoomEntity.room.ManufactureItemDesignIds = string.Empty;
                    UpdateAmmoCraftingMenu();
                }
                else
                {
                    uiManager.ShowInsufficientStarbuxDialogue(price);
                }
            }
        }

        /// <summary>
        /// Fills the info panel for the item in selection slot index, comparing each stat with the
        /// top-level design of the same root, then swaps the main panel for the info panel.
        /// </summary>
        public void ShowAmmoCraftingSelectionInfoPanel(int index)
        {
            RoomEntity selectedRoomEntity = selectedRoom.GetComponent<RoomEntity>();
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", Vector3.zero);

            List<Item> validMissiles = new List<Item>();
            foreach (Item item in gameManager.playerShipEntity.ship.itemList.ToArray())
            {
                if (item.ItemDesign.ItemType == selectedRoomEntity.room.RoomDesign.ManufactureType &&
                    item.ItemDesign.MinRoomLevel <= selectedRoomEntity.room.RoomDesign.Level &&
                    item.ItemDesign.Rank == selectedRoomEntity.room.RoomDesign.ItemRank)
                {
                    if (item.ItemDesign.RequiredResearchDesignId == 0 ||
                        (item.ItemDesign.RequiredResearch != null && item.ItemDesign.RequiredResearch.ResearchState == ResearchState.Completed))
                    {
                        validMissiles.Add(item);
                    }
                }
            }

            // index follows the same filtered, ordered list as the selection slots.
            Item selectedItem = validMissiles[index];
            Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuInfoItemIcon.GetComponent<Image>(), selectedItem.ItemDesign.ImageSprite);
            ammoCraftingMenuInfoNameText.text = selectedItem.ItemDesign.ItemDesignName;
            
            if (selectedItem.ItemDesign.GasCost > 0)
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuInfoCostIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconFuel"));
                ammoCraftingMenuInfoCostText.text = selectedItem.ItemDesign.GasCost.ToString();
            }
            else
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(ammoCraftingMenuInfoCostIcon.GetComponent<Image>(), SingletonManager<SpriteManager>.Instance.GetSpriteByKey("iconMineral"));
                ammoCraftingMenuInfoCostText.text = selectedItem.ItemDesign.MineralCost.ToString();
            }

            ammoCraftingMenuInfoSpaceText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Space") + ": " + selectedItem.ItemDesign.ItemSpace;
            ammoCraftingMenuInfoDescriptionText.text = selectedItem.ItemDesign.ItemDesignDescription;

            // Craft rooms read stats from the craft design's missile design; missile rooms read
            // the item's own missile design.
            MissileDesign missileDesign = selectedRoomEntity.room.RoomDesign.ManufactureType == ItemType.Craft ? selectedItem.ItemDesign.CraftDesign.MissileDesign : selectedItem.ItemDesign.MissileDesign;
            double systemDamage = missileDesign.SystemDamage;
            double hullDamage = missileDesign.HullDamage;
            double crewDamage = missileDesign.CharacterDamage;
            int empLength = missileDesign.EMPLength;
            int fireLength = missileDesign.FireLength;
            int buildTime = selectedItem.ItemDesign.BuildTime;

            // The top-level design of the same root supplies the maximum for each bar.
            ItemDesign topItemDesign = SingletonManager<ItemManager>.Instance.GetTopLevelItemDesign(selectedItem.ItemDesign.RootItemDesignId);
            MissileDesign topMissileDesign = selectedRoomEntity.room.RoomDesign.ManufactureType == ItemType.Craft ? topItemDesign.CraftDesign.MissileDesign : topItemDesign.MissileDesign;
            double topSystemDamage = topMissileDesign.SystemDamage;
            double topHullDamage = topMissileDesign.HullDamage;
            double topCrewDamage = topMissileDesign.CharacterDamage;
            int topEmpLength = topMissileDesign.EMPLength;
            int topFireLength = topMissileDesign.FireLength;
            int topBuildTime = topItemDesign.BuildTime;
            // Each bar shows only when the top value is positive, which also keeps the division
            // away from zero. System damage 1.5 against a top of 3 shows "1.50/3.00" with fill
            // 0.5.
            if (topSystemDamage > 0)
            {
                ammoCraftingMenuInfoSystemDamageText.text = string.Format("{0:0.00}/{1:0.00}", systemDamage, topSystemDamage);
                ammoCraftingMenuInfoSystemDamageBar.GetComponent<Image>().fillAmount = (float)(systemDamage / topSystemDamage);
                ammoCraftingMenuInfoSystemDamageTitle.SetActive(true);
                ammoCraftingMenuInfoSystemDamageBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoSystemDamageTitle.SetActive(false);
                ammoCraftingMenuInfoSystemDamageBar.SetActive(false);
            }
            if (topHullDamage > 0)
            {
                ammoCraftingMenuInfoHullDamageText.text = string.Format("{0:0.00}/{1:0.00}", hullDamage, topHullDamage);
                ammoCraftingMenuInfoHullDamageBar.GetComponent<Image>().fillAmount = (float)(hullDamage / topHullDamage);
                ammoCraftingMenuInfoHullDamageTitle.SetActive(true);
                ammoCraftingMenuInfoHullDamageBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoHullDamageTitle.SetActive(false);
                ammoCraftingMenuInfoHullDamageBar.SetActive(false);
            }

            if (topCrewDamage > 0)
            {
                ammoCraftingMenuInfoCrewDamageText.text = string.Format("{0:0.00}/{1:0.00}", crewDamage, topCrewDamage);
                ammoCraftingMenuInfoCrewDamageBar.GetComponent<Image>().fillAmount = (float)(crewDamage / topCrewDamage);
                ammoCraftingMenuInfoCrewDamageTitle.SetActive(true);
                ammoCraftingMenuInfoCrewDamageBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoCrewDamageTitle.SetActive(false);
                ammoCraftingMenuInfoCrewDamageBar.SetActive(false);
            }

            if (topEmpLength > 0)
            {
                ammoCraftingMenuInfoEMPText.text = empLength + "/" + topEmpLength;
                // The cast to float comes before the division; with 2 against 4, integer division
                // would give 0 instead of 0.5.
                ammoCraftingMenuInfoEMPBar.GetComponent<Image>().fillAmount = (float)empLength / topEmpLength;
                ammoCraftingMenuInfoEMPTitle.SetActive(true);
                ammoCraftingMenuInfoEMPBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoEMPTitle.SetActive(false);
                ammoCraftingMenuInfoEMPBar.SetActive(false);
            }
            if (topFireLength > 0)
            {
                ammoCraftingMenuInfoIncendiaryText.text = fireLength + "/" + topFireLength;
                ammoCraftingMenuInfoIncendiaryBar.GetComponent<Image>().fillAmount = (float)fireLength / topFireLength;
                ammoCraftingMenuInfoIncendiaryTitle.SetActive(true);
                ammoCraftingMenuInfoIncendiaryBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoIncendiaryTitle.SetActive(false);
                ammoCraftingMenuInfoIncendiaryBar.SetActive(false);
            }
            if (topBuildTime > 0)
            {
                ammoCraftingMenuInfoBuildTimeText.text = buildTime + "/" + topBuildTime;
                ammoCraftingMenuInfoBuildTimeBar.GetComponent<Image>().fillAmount = (float)buildTime / topBuildTime;
                ammoCraftingMenuInfoBuildTimeTitle.SetActive(true);
                ammoCraftingMenuInfoBuildTimeBar.SetActive(true);
            }
            else
            {
                ammoCraftingMenuInfoBuildTimeTitle.SetActive(false);
                ammoCraftingMenuInfoBuildTimeBar.SetActive(false);
            }
            // Switching to the info panel also swaps the backgrounds, which ShowMenu restores.
            ammoCraftingMenuMainPanel.SetActive(false);
            ammoCraftingMenuInfoPanel.SetActive(true);
            subBackground.SetActive(true);
            mainBackground.SetActive(false);
        }
    }

}
