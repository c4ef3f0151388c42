/*
 * Holds the player's ship and the ship design catalogue, downloads ships and designs, and sends
 * ship and room commands. Every command goes through PostShipAction, which posts a form and, on
 * success, merges the records in the reply into playerShip and the current user before
 * completeAction runs. With no completeAction, errors raise a popup that leads back to the loading
 * scene. Design downloads save the XML with SaveXml, clear the list and append in a parse
 * callback. DownloadShip returns a ship to its delegate without storing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace PixelStarships
{
    public class ShipManager : SingletonManager<ShipManager>
    {
        public Ship playerShip;
        public List<ShipDesign> shipDesignList = new List<ShipDesign>();

        /// <summary>
        /// Like the download delegate but also carries the ship, which is null whenever success is
        /// false.
        /// </summary>
        public delegate void DownloadShipDelegate(Ship ship, string url, string message, bool success, Action failAction = null);

        protected ShipManager()
        {
        }

        public ShipDesign GetShipDesignById(int shipDesignId)
        {
            foreach (var shipDesign in shipDesignList.ToArray())
            {
                if (shipDesign.ShipDesignId == shipDesignId)
                    return shipDesign;
            }
            return null;
        }

        /// <summary>
        /// Finds the next level for the same race: for a design of race 2 at ShipLevel 3 it returns
        /// the first design of race 2 at level 4. Returns null when the id is unknown or no higher
        /// level exists.
        /// </summary>
        public ShipDesign GetUpgradeShipDesignFromShipDesignId(int shipDesignId)
        {
            ShipDesign shipDesign = GetShipDesignById(shipDesignId);
            if (shipDesign == null)
                return null;
            foreach (var upgradeDesign in shipDesignList.ToArray())
            {
                if (upgradeDesign.RaceId == shipDesign.RaceId && upgradeDesign.ShipLevel == shipDesign.ShipLevel + 1)
                    return upgradeDesign;
            }
            return null;
        }

        public void ScanShip(int userId, SimpleManager.DownloadDelegate del)
        {
            WWWForm form = new WWWForm();
            form.AddField("userId", userId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            Action<ServerMessage> completeAction = null;
            if (del != null)
            {
                // Adapts the delegate to PostShipAction's callback: a null ServerMessage becomes
                // "Success" with true, otherwise the message text with false. If del is null, no
                // callback is passed and failures go to the popup path.
                completeAction = error => del("/ShipService/ScanShip", error != null ? error.Message : "Success", error == null);
            }
            PostShipAction("/ShipService/ScanShip", form, completeAction);
        }

        public void UpgradeShip(SimpleManager.DownloadDelegate del, int shipDesignId)
        {
            WWWForm form = new WWWForm();
            form.AddField("shipDesignId", shipDesignId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            // Same adaptation as in ScanShip, written inline.
            PostShipAction("/ShipService/UpgradeShip", form, del == null ? (Action<ServerMessage>)null : error => del("/ShipService/UpgradeShip", error != null ? error.Message : "Success", error == null));
        }

        public void RushShipUpgrade(Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            PostShipAction("/ShipService/RushShipUpgrade", form, completeAction);
        }

        public void PostShipAction(string action, WWWForm form, Action<ServerMessage> completeAction)
        {
            // WWW with a form sends a POST to the server URL joined with the action path. The
            // request starts here and is awaited in the coroutine.
            StartCoroutine(PostShipAction(new WWW(Configuration.Instance.ServerUrl + action, form), completeAction));
        }

        private IEnumerator PostShipAction(WWW w, Action<ServerMessage> completeAction)
        {
            yield return w;

            ServerMessage error = null;
            // ErrorOf yields null when the request succeeded; only then is the reply applied to
            // local state.
            string message = ErrorOf(w);
            if (message != null)
            {
                Debug.LogWarning(w.url + ": " + message);
                error = new ServerMessage(message);
            }
            else
            {
                UpdateFromServer(w.text);
            }
            // A supplied completeAction alone decides how an error is handled. The popup appears
            // only without one, and only when the main scene UI exists; otherwise the error is
            // just logged.
            MainSceneUIManager uiManager = TempSingleton<MainSceneUIManager>.Instance;
            if (completeAction != null)
            {
                completeAction(error);
            }
            else if (error != null && uiManager != null)
            {
                uiManager.ShowPopupPanel(LocalizationManager.Instance.GetLocalizedText("Oops"), error.Message, true, () => uiManager.GoToScene("LoadingScene"));
            }
        }

        /// <summary>
        /// Walks every element of the reply, nested ones included, and copies selected fields of
        /// known record types onto playerShip and the current user, which must already be set.
        /// Unknown element names are ignored.
        /// </summary>
        private void UpdateFromServer(string xml)
        {
            XElement answer = XElement.Parse(xml);
            Ship ship = playerShip;
            foreach (XElement record in answer.Descendants())
            {
                switch (record.Name.LocalName)
                {
                    case "Room":
                        Room changed = PSObject.Deserialize<Room>(record.ToString());
                        // Only rooms already on the ship are updated; a Room record with an
                        // unknown RoomId is dropped.
                        Room room = ship.Rooms.Find(r => r.RoomId == changed.RoomId);
                        if (room != null)
                        {
                            room.RoomDesignId = changed.RoomDesignId;
                            room.RoomStatus = changed.RoomStatus;
                        }
                        break;
                    case "Item":
                        Item item = PSObject.Deserialize<Item>(record.ToString());
                        Item existing = ship.GetItemById(item.ItemId);
                        if (existing != null)
                        {
                            existing.Quantity = item.Quantity;
                        }
                        else if (item.ShipId == ship.ShipId)
                        {
                            // A new item joins the list only when its ShipId matches this ship,
                            // and it gets a back-reference first.
                            item.ship = ship;
                            ship.itemList.Add(item);
                        }
                        break;
                    case "Ship":
                        Ship changedShip = PSObject.Deserialize<Ship>(record.ToString());
                        ship.ShipDesignId = changedShip.ShipDesignId;
                        ship.UpgradeShipDesignId = changedShip.UpgradeShipDesignId;
                        ship.UpgradeStartDate = changedShip.UpgradeStartDate;
                        break;
                    case "User":
                        User user = PSObject.Deserialize<User>(record.ToString());
                        UserManager.Instance.user.Credits = user.Credits;
                        UserManager.Instance.user.CrewDonated = user.CrewDonated;
                        break;
                    case "Character":
                        Character changedCharacter = PSObject.Deserialize<Character>(record.ToString());
                        // FindAll updates every character sharing the id, not just the first.
                        foreach (Character character in ship.Characters.FindAll(c => c.CharacterId == changedCharacter.CharacterId))
                        {
                            character.RoomId = changedCharacter.RoomId;
                            character.Level = changedCharacter.Level;
                            character.DeploymentDate = changedCharacter.DeploymentDate;
                        }
                        break;
                }
            }
        }

        public void DownloadShipDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadShipDesigns(Configuration.Instance.ServerUrl + "/ShipService/ListAllShipDesigns", del, failAction));
        }

        private IEnumerator DownloadShipDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("ShipDesigns.txt", w.text);

                // Cleared before parsing because ParseShipDesigns appends to the list.
                shipDesignList.Clear();
                ReadXML(url, del, w.text, "ShipDesigns", ParseShipDesigns, failAction);
            }
        }

        private void ParseShipDesigns(string xml)
        {
            shipDesignList.AddRange(PSObject.DeserializeList<ShipDesign>(xml, "ShipDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("ShipDesignVersion", (float)SystemManager.Instance.settings.ShipDesignVersion);
            });
        }

        public void LoadShipDesigns(SimpleManager.DownloadDelegate del)
        {
            shipDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/ShipService/ListAllShipDesigns", del, LoadXML("ShipDesigns.txt"), "ShipDesigns", ParseShipDesigns);
        }

        public void DownloadShip(ShipManager.DownloadShipDelegate del, int userId, Action failAction = null)
        {
            StartCoroutine(DownloadShip(Configuration.Instance.ServerUrl + "/ShipService/GetShipByUserId?userId=" + userId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadShip(string url, ShipManager.DownloadShipDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(null, w.url, w.error, false, failAction);
            }
            else
            {
                Ship ship = null;
                // ship is assigned by the parse lambda. The completion hands it over only when
                // ReadXML reports success, and passes null otherwise.
                ReadXML(url, (completeUrl, message, success, fail) => del(success ? ship : null, completeUrl, message, success, fail), w.text, "Ship", xml => ship = PSObject.Deserialize<Ship>(xml), failAction);
            }
        }
    }
}
