/*
 * Keeps the item design catalog in memory and handles the item service requests for the player's
 * items. Designs are read either from the cached ItemDesigns.txt on Awake or from a download that
 * is first saved to that file. Both paths go through ReadXML with ParseItemDesigns as the parser,
 * and the lookup methods then scan itemDesignList one entry at a time. Item list, activation and
 * combination replies are parsed inside SharedManager.RunActionAsync, and their callbacks are sent
 * back through SendTaskToMainThread. Activation and combination also merge the returned items into
 * ShipManager's player ship inventory, limited by its free capacity.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using PixelStarships;

namespace PixelStarships
{
    public class ItemManager : SingletonManager<ItemManager>
    {

        /// <summary>
        /// Design catalog read by every lookup below; LoadItemDesigns and a successful
        /// DownloadItemDesigns clear it and refill it as a whole.
        /// </summary>
        public List<ItemDesign> itemDesignList = new List<ItemDesign>();

        /// <summary>
        /// Set true as soon as a ListItemsOfAShip reply arrives without a transport error, before
        /// that reply is parsed, so it does not mean parsing succeeded.
        /// </summary>
        public bool downloaded = false;

        protected ItemManager()
        {

        }

        void Awake()
        {
            // In any scene except the loading scene, designs are loaded from the saved file with
            // no callback.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "LoadingScene")
            {
                LoadItemDesigns(null);
            }
        }

        public ItemDesign GetItemDesignByID(int itemDesignID)
        {
            // Looping over a ToArray snapshot means a Clear or Add on itemDesignList during the
            // loop cannot raise a collection-modified exception; the first design with a matching
            // id wins, and null means no match.
            foreach (var itemDesign in itemDesignList.ToArray())
            {
                if (itemDesign.ItemDesignId == itemDesignID)
                    return itemDesign;
            }

            return null;
        }

        public void DownloadItemDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            // The language key is read when the URL is built, so a later ChangeLanguage only
            // affects downloads started after it.
            StartCoroutine(DownloadItemDesigns(Configuration.Instance.ServerUrl + "/ItemService/ListItemDesigns2?languageKey=" + LocalizationManager.Instance.CurrentServerLanguage, del, failAction));
        }

        private IEnumerator DownloadItemDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // del is called without a null check on this path, so callers must pass one;
            // itemDesignList keeps its previous contents when the request fails.
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // The raw reply is cached to ItemDesigns.txt before parsing; LoadItemDesigns reads
                // that same file later.
                SaveXml("ItemDesigns.txt", w.text);

                // Clearing only after a successful reply keeps the old designs on failure;
                // ParseItemDesigns then appends into the emptied list.
                itemDesignList.Clear();
                ReadXML(url, del, w.text, "ItemDesigns", ParseItemDesigns, failAction);
            }
        }

        private void ParseItemDesign(string xml)
        {
            var itemDesign = PSObject.Deserialize<ItemDesign>(xml);
            Debug.Log(itemDesign.ToString() + itemDesignList.Count);
            itemDesignList.Add(itemDesign);
        }

        private void ParseItemDesigns(string xml)
        {
            // The whole reply is loaded as one container and each design is appended in order, so
            // duplicates in the reply stay duplicated.
            var container = ItemDesignContainer.LoadFromText(xml);

            foreach (var itemDesign in container.itemDesigns)
            {
                Debug.Log(itemDesign.ToString() + itemDesignList.Count);
                itemDesignList.Add(itemDesign);
            }

            // The version stamp is queued through SendTaskToMainThread because PlayerPrefs is a
            // Unity API meant for the main thread; the cast to float loses precision for very
            // large version numbers.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ItemDesignVersion", (float)SystemManager.Instance.settings.ItemDesignVersion);
            });
        }

        public void LoadItemDesigns(SimpleManager.DownloadDelegate del)
        {
            //load xml from file
            itemDesignList.Clear();
            // Uses the same parse path as a download, but with the cached ItemDesigns.txt text,
            // and the list is cleared before the file is read.
            this.ReadXML(Configuration.Instance.ServerUrl + "/ItemService/ListItemDesigns2?languageKey=" + LocalizationManager.Instance.CurrentServerLanguage, del, LoadXML("ItemDesigns.txt"), "ItemDesigns", ParseItemDesigns);
        }

        public void DownloadItems(SimpleManager.DownloadListDelegate<Item> del, Action failAction = null)
        {
            // Needs a logged-in user, because the access token is read from
            // UserManager.Instance.userLogin when the URL is built.
            StartCoroutine(DownloadItems(Configuration.Instance.ServerUrl + "/ItemService/ListItemsOfAShip?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }
        
        private IEnumerator DownloadItems(string url, SimpleManager.DownloadListDelegate<Item> del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
                // Unlike the design download, a null del is allowed here, and a failed request
                // then ends with only the log line.
                if (del != null)
                    del(null, w.url, w.error, false, failAction);
            }
            else
            {
                // Cached to Items.txt for LoadItems, then parsed for elements named Item.
                SaveXml("Items.txt", w.text);

                downloaded = true;

                ReadItems(url, del, w.text, "Item", failAction);
            }
        }
        
        public Item ParseItem(string xml)
        {
            return PSObject.Deserialize<Item>(xml);
        }

        public void ReadItems(string url, SimpleManager.DownloadListDelegate<Item> del, string text, string name, Action failAction = null)
        {
            ReadItemXML(url, del, text, name, failAction);
        }

        public void ReadItemXML(string url, SimpleManager.DownloadListDelegate<Item> del, string text, string name, Action failAction = null)
        {
            var sharedManager = Singleton<SharedManager>.Instance;
            // Parsing runs inside RunActionAsync, and both the success and the error result reach
            // del only through SendTaskToMainThread.
            sharedManager.RunActionAsync("ReadItems", () =>
            {
                // Any errorMessage attribute turns the whole reply into a failure: for a reply
                // containing errorMessage="No space ", the text between the quotes, trimmed to No
                // space, becomes the message.
                var errorMessage = text.Contains("errorMessage") ? new ServerMessage(text.Split(new string[] { "errorMessage=\"" }, StringSplitOptions.None)[1].Split(new string[] { "\"" }, StringSplitOptions.None)[0].Trim()) : null;

                if (errorMessage == null)
                {
                    List<Item> itemList = new List<Item>();

                    XmlTextReader reader = new XmlTextReader(new StringReader(text));

                    // ReadOuterXml consumes the matched element and leaves the reader on the next
                    // node, so Read is called only in the else branch; calling it after a match as
                    // well would skip a sibling element.
                    while (!reader.EOF)
                    {
                        // Elements are matched by name at any depth, and each match becomes a
                        // separate Item; a reply with no match gives an empty list that is
                        // reported as success.
                        if (reader.Name == name)
                        {
                            itemList.Add(ParseItem(reader.ReadOuterXml()));
                        }
                        else
                            reader.Read();
                    }

                    if (del != null)
                        sharedManager.SendTaskToMainThread(() =>
                        {
                            del(itemList, url, "Success", true, failAction);
                        });
                }
                else
                {
                    if (del != null)
                        sharedManager.SendTaskToMainThread(() =>
                        {
                            del(null, url, errorMessage.Message, false, failAction);
                        });
                }
            });
        }

        /// <summary>
        /// Replays Items.txt through the same parser; the URL built here is only handed to del as
        /// an identifier, and no request is made.
        /// </summary>
        public void LoadItems(SimpleManager.DownloadListDelegate<Item> del)
        {
            //load xml from file
            this.ReadItems(Configuration.Instance.ServerUrl + "/ItemService/ListItemsOfAShip?accessToken=" + UserManager.Instance.userLogin.accessToken, del, LoadXML("Items.txt"), "Item");
        }

        /// <summary>
        /// Returns the first design, in list order, whose RequiredResearchDesignId matches, or
        /// null.
        /// </summary>
        public ItemDesign GetItemDesignByResearchDesignId(int researchDesignId)
        {
            foreach (var itemDesign in itemDesignList.ToArray())
            {
                if (itemDesign.RequiredResearchDesignId == researchDesignId)
                    return itemDesign;
            }

            return null;
        }

        public ItemDesign GetItemDesignByCraftDesignId(int craftDesignId)
        {
            foreach (var itemDesign in itemDesignList.ToArray())
            {
                if (itemDesign.CraftDesignId == craftDesignId)
                    return itemDesign;
            }

            return null;
        }

        /// <summary>
        /// Picks the highest Level among designs that share rootItemDesignId: with levels 1, 3 and
        /// 2 it returns the level 3 design; on equal levels the earlier one stays because the
        /// comparison is strict; no match gives null.
        /// </summary>
        public ItemDesign GetTopLevelItemDesign(int rootItemDesignId)
        {
            ItemDesign topLevelItemDesign = null;

            foreach (var itemDesign in itemDesignList.ToArray())
            {
                if (itemDesign.RootItemDesignId == rootItemDesignId)
                {
                    if (topLevelItemDesign == null || itemDesign.Level > topLevelItemDesign.Level)
                        topLevelItemDesign = itemDesign;
                }
            }

            return topLevelItemDesign;
        }

        public void DeleteItem(int itemId, int quantity)
        {
            // Sends the request with no callback and no local inventory change; only a transport
            // error is logged.
            StartCoroutine(DeleteItem(Configuration.Instance.ServerUrl + "/ItemService/DeleteItem2?itemId=" + itemId + "&quantity=" + quantity + "&accessToken=" + UserManager.Instance.userLogin.accessToken, itemId, quantity));
        }

        private IEnumerator DeleteItem(string url, int itemId, int quantity)
        {
            // itemId, quantity and token travel both in the query string and as form fields;
            // passing a form makes WWW send a POST.
            WWWForm form = new WWWForm();
            form.AddField("itemId", itemId);
            form.AddField("quantity", quantity);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            WWW w = new WWW(url, form);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
            }

        }

        public void UseItem(int itemId, Action<List<Item>, ServerMessage> endAction = null)
        {
            StartCoroutine(UseItem(Configuration.Instance.ServerUrl + "/ItemService/ActivateItem?itemId=" + itemId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, itemId, endAction));
        }

        private IEnumerator UseItem(string url, int itemId, Action<List<Item>, ServerMessage> endAction = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("itemId", itemId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            WWW w = new WWW(url, form);

            yield return w;

            Debug.LogWarning(w.text);

            // A transport error reports a localized Connection Failure. message with a null list,
            // called directly from the coroutine rather than through SendTaskToMainThread.
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
                var message = new ServerMessage(LocalizationManager.Instance.GetLocalizedText("Connection Failure."));

                if (endAction != null)
                    endAction(null, message);
            }
            else
            {
                var xmlText = w.text;
                var shipManager = ShipManager.Instance;
                var sharedManager = Singleton<SharedManager>.Instance;
                sharedManager.RunActionAsync("UseItem", () =>
                {
                    // An error message does not stop processing: any ActivateItem results are
                    // still parsed and merged, and the message goes to endAction along with them.
                    var errorMessage = xmlText.Contains("errorMessage") ? new ServerMessage(xmlText.Split(new string[] { "errorMessage=\"" }, StringSplitOptions.None)[1].Split(new string[] { "\"" }, StringSplitOptions.None)[0].Trim()) : null;

                    List<Item> returnedItems = new List<Item>();

                    XmlTextReader reader = new XmlTextReader(new StringReader(xmlText));

                    while (!reader.EOF)
                    {
                        if (reader.Name == "ActivateItem")
                        {
                            var activateItem = PSObject.Deserialize<ActivateItem>(reader.ReadOuterXml());
                            // A null result adds nothing, so a reply can produce an empty
                            // returnedItems list.
                            if (activateItem.result != null)
                            {
                                //item:33008x1|33009x1|33010x1
                                string items = activateItem.result.Replace("item:", string.Empty);
                                List<string> itemEntries = items.Split('|').ToList();
                                foreach (var itemEntry in itemEntries.ToArray())
                                {
                                    // Each entry splits on x into design id and quantity, e.g.
                                    // 12x3 gives ItemDesignId 12 and Quantity 3; a non-numeric
                                    // part makes int.Parse throw inside the async action.
                                    string[] values = itemEntry.Split('x');
                                    int[] intValues = values.Select(int.Parse).ToArray();

                                    Item item = new Item();
                                    item.ItemDesignId = intValues[0];
                                    item.Quantity = intValues[1];

                                    returnedItems.Add(item);
                                }
                            }

                            //returned message can be read in error message
                        }
                        else
                            reader.Read();
                    }

                    // Merging matches on ItemDesignId and changes the returned Item objects
                    // themselves, so endAction receives the clamped quantities, not the ones the
                    // server sent.
                    foreach (var item in returnedItems.ToArray())
                    {
                        //find matching items and stack them together.
                        bool itemFound = false;
                        foreach (var existingItem in shipManager.playerShip.itemList.ToArray())
                        {
                            if (existingItem.ItemDesignId == item.ItemDesignId)
                            {
                                itemFound = true;
                                // Example: ItemCapacity 100, TotalItems 90, an existing stack of 5
                                // and 20 returned give min(100 - 90 + 5, 20) = 15, and the stack
                                // is set to 15.
                                item.Quantity = Mathf.Min(shipManager.playerShip.ItemCapacity - shipManager.playerShip.TotalItems + existingItem.Quantity, item.Quantity);
                                existingItem.Quantity = item.Quantity;
                                break;
                            }
                        }

                        if (!itemFound)
                        {
                            // A new stack gets only the free space: with capacity 100, 90 held and
                            // 20 returned it is added with 10, and with 0 when the ship is full.
                            item.Quantity = Mathf.Min(shipManager.playerShip.ItemCapacity - shipManager.playerShip.TotalItems, item.Quantity);
                            shipManager.playerShip.itemList.Add(item);
                        }
                    }

                    // The inventory is updated even when endAction is null; only the callback is
                    // skipped.
                    if (endAction != null)
                    {
                        sharedManager.SendTaskToMainThread(() =>
                        {
                            endAction(returnedItems, errorMessage);
                        });
                    }
                });
            }
        }

        public void CombineItem(int itemId, int itemDesignId, Action<ServerMessage> endAction = null)
        {
            StartCoroutine(CombineItem(Configuration.Instance.ServerUrl + "/ItemService/CombineItem?itemId=" + itemId + "&itemDesignId=" + itemDesignId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, itemId, itemDesignId, endAction));
        }

        private IEnumerator CombineItem(string url, int itemId, int itemDesignId, Action<ServerMessage> endAction = null)
        {
            WWWForm form = new WWWForm();
            form.AddField("itemId", itemId);
            form.AddField("itemDesignId", itemDesignId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            WWW w = new WWW(url, form);

            yield return w;

            Debug.LogWarning(w.text);

            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error + "12345");
                var message = new ServerMessage(LocalizationManager.Instance.GetLocalizedText("Connection Failure."));

                if (endAction != null)
                    endAction(message);
            }
            else
            {
                var xmlText = w.text;
                var shipManager = ShipManager.Instance;
                var sharedManager = Singleton<SharedManager>.Instance;
                sharedManager.RunActionAsync("CombineItem", () =>
                {
                    var errorMessage = xmlText.Contains("errorMessage") ? new ServerMessage(xmlText.Split(new string[] { "errorMessage=\"" }, StringSplitOptions.None)[1].Split(new string[] { "\"" }, StringSplitOptions.None)[0].Trim()) : null;

                    List<Item> returnedItems = new List<Item>();
                    XmlTextReader reader = new XmlTextReader(new StringReader(xmlText));

                    while (!reader.EOF)
                    {
                        // The combine reply is read as full Item elements, not as the ActivateItem
                        // result string.
                        if (reader.Name == "Item")
                        {
                            returnedItems.Add(ParseItem(reader.ReadOuterXml()));
                        }
                        else
                            reader.Read();
                    }

                    foreach (var item in returnedItems.ToArray())
                    {
                        //find matching items and stack them together.
                        bool itemFound = false;
                        foreach (var existingItem in shipManager.playerShip.itemList.ToArray())
                        {
                            // Matching here uses ItemId rather than design id, with the same
                            // capacity clamp as UseItem.
                            if (existingItem.ItemId == item.ItemId)
                            {
                                itemFound = true;
                                item.Quantity = Mathf.Min(shipManager.playerShip.ItemCapacity - shipManager.playerShip.TotalItems + existingItem.Quantity, item.Quantity);
                                existingItem.Quantity = item.Quantity;
                                break;
                            }
                        }

                        if (!itemFound)
                        {
                            item.Quantity = Mathf.Min(shipManager.playerShip.ItemCapacity - shipManager.playerShip.TotalItems, item.Quantity);
                            shipManager.playerShip.itemList.Add(item);
                        }
                    }

                    // Only the error message is reported back; callers see the merged items
                    // through shipManager.playerShip.itemList.
                    if (endAction != null)
                    {
                        sharedManager.SendTaskToMainThread(() =>
                        {
                            endAction(errorMessage);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Three-letter label for each listed enhancement type; any value not listed returns an
        /// empty string.
        /// </summary>
        public string GetEnhancementTypeShortString(EnhancementType type)
        {
            switch (type)
            {
                case EnhancementType.Ability:
                    return "ABL";
                case EnhancementType.Attack:
                    return "ATK";
                case EnhancementType.Engine:
                    return "ENG";
                case EnhancementType.FireResistance:
                    return "RST";
                case EnhancementType.Hp:
                    return "HP";
                case EnhancementType.Pilot:
                    return "PLT";
                case EnhancementType.Repair:
                    return "RPR";
                case EnhancementType.Shield:
                    return "SHL";
                case EnhancementType.Stamina:
                    return "STA";
                case EnhancementType.Weapon:
                    return "WPN";

            }
            return string.Empty;
        }

        /// <summary>
        /// Only FireResistance gets a spaced label; every other value uses its enum name, e.g. Hp
        /// stays Hp.
        /// </summary>
        public string GetEnhancementTypeProperString(EnhancementType type)
        {
            switch (type)
            {
                case EnhancementType.FireResistance:
                    return "Fire Resistance";
            }
            return type.ToString();
        }

        /// <summary>
        /// Builds a new list on each call, in catalog order; an unmatched subtype gives an empty
        /// list, not null.
        /// </summary>
        public List<ItemDesign> GetItemDesignsOfItemSubType(ItemSubType subType)
        {
            List<ItemDesign> itemDesigns = new List<ItemDesign>();
            foreach (var itemDesign in itemDesignList.ToArray())
            {
                if (itemDesign.ItemSubType == subType)
                {
                    itemDesigns.Add(itemDesign);
                }
            }
            return itemDesigns;
        }
    }
}
