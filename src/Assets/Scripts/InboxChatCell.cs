/*
 * Displays an inbox system message that carries a reward or a market sale, and handles collecting
 * it. ActivityArgument is read as "type:value", where an item's value is "id" or "idxquantity".
 * UpdateUI replaces the sender name with a readable reward name and shows the collected state.
 * ClaimButtonPressed checks storage for minerals, gas and items and can warn about overflow; after
 * confirmation, or after the asset download for characters and rooms, it calls ProcessClaim.
 * ProcessClaim asks MessageManager to collect the reward and applies the returned item, room or
 * character to the ship and inventory UI.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class InboxChatCell : ChatCell
    {
        [Header("<|| Inbox Cell UI ||>")]
        public Button inboxCollectButton;
        public Text inboxCollectButtonText;
        /// <summary>
        /// Runs base.UpdateUI first, so CheckMessageActivity can overwrite the sender name with the
        /// reward name.
        /// </summary>
        public override void UpdateUI()
        {
            base.UpdateUI();
            CheckMessageActivity();
            string activityArgument = messageModel.ActivityArgument;
            string[] strings = activityArgument.Split(':');

            string resourceType = strings.First();
            string resourceValue = strings.Last();
            badgeUserIcon.GetComponent<Image>().preserveAspect = true;
        }

        /// <summary>
        /// Only System messages with Reward, RewardCollected or MarketSold activity change the
        /// display.
        /// </summary>
        void CheckMessageActivity()
        {
            if (messageModel.MessageType == MessageType.System)
            {
                if (messageModel.ActivityType == ActivityType.Reward
                    || messageModel.ActivityType == ActivityType.RewardCollected
                    || messageModel.ActivityType == ActivityType.MarketSold)
                {
                    // Example: "item:42x3" splits into ["item","42x3"], then the last part splits
                    // into ["42","3"]. "mineral:500" gives ["mineral","500"] and then ["500"].
                    string[] strings = messageModel.ActivityArgument.Split(':');
                    string[] itemIdAndQuantity = strings.Last().Split('x');

                    // Quantity stays 0 when the value has no 'x' part.
                    int rewardQuantityInt = 0;
                    if(itemIdAndQuantity.Count() > 1)
                    {
                        rewardQuantityInt = int.Parse(itemIdAndQuantity.Last());
                    }
                    
                    string resourceType = strings.First();
                    // Requires at least one ':' in the argument. For items, strings[1] is replaced
                    // below with the name from the id before the 'x'.
                    string resourceValue = strings[1];
                    // Characters and rooms are shown by the name of the design whose id is the
                    // value.
                    if (resourceType == "character")
                    {
                        resourceValue = SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(int.Parse(resourceValue)).CharacterDesignName;
                    }
                    else if(resourceType == "room")
                    {
                        resourceValue = SingletonManager<RoomManager>.Instance.GetRoomDesignByID(int.Parse(resourceValue)).RoomName;
                    }else if(resourceType == "item")
                    {
                        // The suffix appears only for a quantity above 1: "item:42x3" shows the
                        // name followed by " x3", while "item:42x1" and "item:42" show the name
                        // alone.
                        if(rewardQuantityInt > 1)
                        {
                            resourceValue = SingletonManager<ItemManager>.Instance.GetItemDesignByID(int.Parse(itemIdAndQuantity.First())).ItemDesignName + string.Format(" x{0}",rewardQuantityInt);
                        }
                        else
                        {
                            resourceValue = SingletonManager<ItemManager>.Instance.GetItemDesignByID(int.Parse(itemIdAndQuantity.First())).ItemDesignName;
                        }
                    }
                    else
                    {
                        // Any other type, such as mineral, gas or starbux, must carry an integer
                        // value, which ConvertNumToString formats.
                        resourceValue = Singleton<SharedManager>.Instance.ConvertNumToString(int.Parse(resourceValue));
                    }
                    usernameText.text = resourceValue;
                    // A collected reward hides the collect button, both its Button component and
                    // its Image, and labels it "Collected!".
                    if (messageModel.ActivityType == ActivityType.RewardCollected)
                    {
                        inboxCollectButton.enabled = false;
                        inboxCollectButton.GetComponent<Image>().enabled = false;
                        inboxCollectButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Collected!");
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a path by the resource type before the first ':'. Characters and rooms download
        /// their assets first. Minerals, gas and items are checked against storage capacity.
        /// Starbux are claimed directly. Any other type does nothing.
        /// </summary>
        public void ClaimButtonPressed()
        {
            string activityArgument = messageModel.ActivityArgument;
            string[] strings = activityArgument.Split(new string[] { ":" }, System.StringSplitOptions.None);

            string resourceType = strings.First();
            string resourceValue = strings.Last();

            // The claim is processed only in the download callback, so the character's assets are
            // present before the character is created.
            if (resourceType == "character")
            {
                CharacterDesign design = SingletonManager<CharacterManager>.Instance.GetCharacterDesignByID(int.Parse(resourceValue));
                var stack = SingletonManager<CharacterManager>.Instance.GetRequiredFileIDStackForCharacterDesign(design);
                TempSingleton<MainSceneUIManager>.Instance.StartDownloadAssets(stack, () =>
                {
                    ProcessClaim();
                });

            }
            else if (resourceType == "room")
            {
                RoomDesign design = SingletonManager<RoomManager>.Instance.GetRoomDesignByID(int.Parse(resourceValue));
                var stack = SingletonManager<RoomManager>.Instance.GetRequiredFileIDStackForRoomDesign(design);
                TempSingleton<MainSceneUIManager>.Instance.StartDownloadAssets(stack, () =>
                {
                    ProcessClaim();
                });
            }
            else if (resourceType == "mineral")
            {
                // There are three outcomes. With 900 of 1000 minerals and a 300 reward, the total
                // would be 1200, so a dialog warns that 200 will be lost, and Continue claims. A
                // 100 reward claims directly. At 1000 of 1000, a "full" popup appears and nothing
                // is claimed.
                if (SingletonManager<ShipManager>.Instance.playerShip.TotalMinerals < SingletonManager<ShipManager>.Instance.playerShip.MineralCapacity)
                {
                    if (SingletonManager<ShipManager>.Instance.playerShip.TotalMinerals + int.Parse(resourceValue) > SingletonManager<ShipManager>.Instance.playerShip.MineralCapacity)
                    {
                        int amountLost = SingletonManager<ShipManager>.Instance.playerShip.TotalMinerals + int.Parse(resourceValue) - SingletonManager<ShipManager>.Instance.playerShip.MineralCapacity;

                        string msg = string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Your {0} storage is almost full. You will lose {1} {2} if you continue."), resourceType, amountLost, resourceType);
                        TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Not enough storage"), msg, okClicked =>
                        {
                            if (okClicked)
                            {
                                ProcessClaim();
                            }
                        }, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Continue"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Cancel"));
                    }
                    else
                    {
                        ProcessClaim();
                    }
                }
                else
                {
                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), string.Format("Your {0} storage is full", resourceType));
                }
            }
            else if (resourceType == "gas")
            {
                // Uses the same three-way check as minerals, with the gas total and capacity.
                if (SingletonManager<ShipManager>.Instance.playerShip.TotalGas < SingletonManager<ShipManager>.Instance.playerShip.GasCapacity)
                {
                    if (SingletonManager<ShipManager>.Instance.playerShip.TotalGas + int.Parse(resourceValue) > SingletonManager<ShipManager>.Instance.playerShip.GasCapacity)
                    {
                        int amountLost = SingletonManager<ShipManager>.Instance.playerShip.TotalGas + int.Parse(resourceValue) - SingletonManager<ShipManager>.Instance.playerShip.GasCapacity;

                        string msg = string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Your {0} storage is almost full. You will lose {1} {2} if you continue."), resourceType, amountLost, resourceType);
                        TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Not enough storage"), msg, okClicked =>
                        {
                            if (okClicked)
                            {
                                ProcessClaim();
                            }
                        }, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Continue"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Cancel"));
                    }
                    else
                    {
                        ProcessClaim();
                    }
                }
                else
                {
                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), string.Format("Your {0} storage is full", resourceType));
                }
            }
            else if(resourceType == "starbux")
            {
                // Starbux are claimed with no capacity check.
                ProcessClaim();
            }
            else if (resourceType == "item")
            {
                // Converted to a list so that a default quantity can be appended: "42" becomes
                // ["42","1"], while "42x5" stays ["42","5"].
                var itemIdAndQuantity = resourceValue.Split('x').ToList();
                // The design is looked up only so its name can appear in the overflow warning.
                var itemToClaim = SingletonManager<ItemManager>.Instance.GetItemDesignByID(int.Parse(itemIdAndQuantity.First()));
                if (itemIdAndQuantity.Count() == 1)
                {
                    itemIdAndQuantity.Add("1");
                }

                // Compares the item count with the quantity to add. For example, 48 of 50 items
                // plus 5 would lose 3, which triggers the warning.
                if (SingletonManager<ShipManager>.Instance.playerShip.TotalItems < SingletonManager<ShipManager>.Instance.playerShip.ItemCapacity)
                {
                    if (SingletonManager<ShipManager>.Instance.playerShip.TotalItems + int.Parse(itemIdAndQuantity.Last()) > SingletonManager<ShipManager>.Instance.playerShip.ItemCapacity)
                    {
                        int amountLost = SingletonManager<ShipManager>.Instance.playerShip.TotalItems + int.Parse(itemIdAndQuantity.Last()) - SingletonManager<ShipManager>.Instance.playerShip.ItemCapacity;

                        // The design name fills the last placeholder, and the resource type fills
                        // the first.
                        string msg = string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Your {0} storage is almost full. You will lose {1} {2} if you continue."), resourceType, amountLost, itemToClaim.ItemDesignName);
                        TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Not enough storage"), msg, okClicked =>
                        {
                            if (okClicked)
                            {
                                ProcessClaim();
                            }
                        }, SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Continue"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Cancel"));
                    }
                    else
                    {
                        ProcessClaim();
                    }
                }
                else
                {
                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), string.Format(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Your {0} storage is full"), resourceType));
                }
            }
        }

        /// <summary>
        /// Hides the button and shows "Collecting..." before the request is sent, so it can't be
        /// pressed again while the request is pending. On success the callback applies the first
        /// non-null result among item, room and character, in that order.
        /// </summary>
        void ProcessClaim()
        {
            inboxCollectButton.enabled = false;
            inboxCollectButton.GetComponent<Image>().enabled = false;
            inboxCollectButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Collecting...");
            SingletonManager<MessageManager>.Instance.collectRewardFromMessage(messageModel.MessageId, (error,item,room,character) =>
            {
                // Success means there is no error object, or its message is empty.
                if (error == null || string.IsNullOrEmpty(error.Message))
                {
                    if (item != null)
                    {
                        switch (item.ItemDesign.ItemType)
                        {
                            case ItemType.Mineral:
                                // Sets the total to the returned quantity rather than adding to
                                // it, so Quantity is treated as the new balance.
                                SingletonManager<ShipManager>.Instance.playerShip.TotalMinerals = item.Quantity;
                                break;
                            case ItemType.Gas:
                                SingletonManager<ShipManager>.Instance.playerShip.TotalGas = item.Quantity;
                                break;
                            case ItemType.Equipment:
                                // New equipment is added to the ship's list and created in the
                                // scene. Equipment already owned gets its quantity replaced and
                                // its inventory entry refreshed.
                                var selectedItem = SingletonManager<ShipManager>.Instance.playerShip.GetItemById(item.ItemId);
                                if (selectedItem == null)
                                {
                                    SingletonManager<ShipManager>.Instance.playerShip.itemList.Add(item);
                                    TempSingleton<MainSceneController>.Instance.CreateEquipment(item);
                                }
                                else
                                {
                                    selectedItem.Quantity = item.Quantity;
                                    TempSingleton<MainSceneUIManager>.Instance.RefreshEquipmentInInventory(selectedItem);
                                }
                                break;
                        }
                    }else if (room != null)
                    {
                        var shipEntity = TempSingleton<MainSceneController>.Instance.playerShipEntity;
                        // The room is added to the ship's room list and given an inventory button
                        // wired to RoomInputEvent.
                        shipEntity.ship.Rooms.Add(room);
                        RoomManager.RoomButtonClickDelegate roomDelegate = new RoomManager.RoomButtonClickDelegate(TempSingleton<MainSceneUIManager>.Instance.RoomInputEvent);
                        SingletonManager<RoomManager>.Instance.CreateRoomInInventory(shipEntity, room, room.RoomDesign, roomDelegate, TempSingleton<MainSceneUIManager>.Instance.inventoryRoomList);
                    }else if(character != null)
                    {
                        CharacterManager.CrewButtonClickDelegate crewDelegate = new CharacterManager.CrewButtonClickDelegate(TempSingleton<MainSceneUIManager>.Instance.CrewInputEvent);
                        // The character is created as crew in the inventory character list, wired
                        // to CrewInputEvent.
                        SingletonManager<CharacterManager>.Instance.CreateNonStandardCrew(TempSingleton<MainSceneController>.Instance.playerShipEntity,TempSingleton<MainSceneUIManager>.Instance.inventoryCharacterList,character, crewDelegate,false);
                    }
                    inboxCollectButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Collected!");

                    SingletonManager<SoundManager>.Instance.PlaySound("starbux.wav");

                    // The message is marked collected locally, so a later UpdateUI shows the
                    // collected state.
                    messageModel.ActivityType = ActivityType.RewardCollected;
                    TempSingleton<MainSceneUIManager>.Instance.UpdateAllResourcePanels();
                }
                else
                {
                    // On failure the button stays hidden, is labelled "Unavailable", and the
                    // server's error text is shown in a popup.
                    inboxCollectButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Unavailable");

                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Oops"), error.Message);
                }
            });
        }
    }
}
