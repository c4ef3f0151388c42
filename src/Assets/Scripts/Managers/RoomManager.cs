/*
 * Keeps the room-related design catalogues (room designs, their sprites, missile and craft
 * designs, purchase entries) and a ship's room actions. It also builds scene entities for a ship's
 * rooms and crew, and sends room commands to the server. Catalogue downloads share one pattern: a
 * WWW coroutine passes errors to the delegate, or saves the XML with SaveXml, clears the target
 * collection and hands ReadXML a parse method. That method appends the deserialized objects and
 * records a version number in PlayerPrefs. The matching Load methods rebuild each collection from
 * the saved file. Room commands go through ShipManager.PostShipAction, which applies the server's
 * reply to the player's ship.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PixelStarships
{
    public class RoomManager : SingletonManager<RoomManager>
    {
        /// <summary>
        /// Non-generic Stack filled in reverse by ParseRoomDesigns. Its ToArray returns elements
        /// top-first, so it lists the designs in the order the server sent them.
        /// </summary>
        public Stack roomDesignStack = new Stack();
        public List<RoomDesignSprite> roomDesignSpriteList = new List<RoomDesignSprite>();
        public List<MissileDesign> missileDesignList = new List<MissileDesign>();
        public List<CraftDesign> craftDesignList = new List<CraftDesign>();
        public List<RoomDesignPurchase> roomDesignPurchaseList = new List<RoomDesignPurchase>();
        public List<RoomAction> roomActionList = new List<RoomAction>();

        /// <summary>
        /// Handler wired into each RoomEntity created here, receiving the room's GameObject, the
        /// kind of pointer event and its data.
        /// </summary>
        public delegate void RoomButtonClickDelegate(GameObject room, EventTriggerType type, PointerEventData data);

        protected RoomManager()
        {
        }

        /// <summary>
        /// Walks a copy of the stack without popping, so the collection stays intact. Returns the
        /// first design with the id, or null.
        /// </summary>
        public RoomDesign GetRoomDesignByID(int roomDesignId)
        {
            foreach (RoomDesign roomDesign in roomDesignStack.ToArray())
            {
                if (roomDesign.RoomDesignId == roomDesignId)
                    return roomDesign;
            }
            return null;
        }

        public MissileDesign GetMissileDesignById(int missileDesignId)
        {
            foreach (var missileDesign in missileDesignList.ToArray())
            {
                if (missileDesign.MissileDesignId == missileDesignId)
                    return missileDesign;
            }
            return null;
        }

        public CraftDesign GetCraftDesignById(int craftDesignId)
        {
            foreach (var craftDesign in craftDesignList.ToArray())
            {
                if (craftDesign.CraftDesignId == craftDesignId)
                    return craftDesign;
            }
            return null;
        }

        /// <summary>
        /// Collects every image file a room design needs: its interior, logo and construction
        /// sprites, each sprite listed for it in roomDesignSpriteList, the frames of those entries'
        /// animations, and the launch, main and hit animation frames of its missile design. Null
        /// sprites and animations are skipped, and file ids go through a HashSet, so if the
        /// interior and logo share image file 12 it is requested once. FileManager then picks which
        /// of these ids still need downloading.
        /// </summary>
        public Stack GetRequiredFileIDStackForRoomDesign(RoomDesign roomDesign)
        {
            var sprites = new List<Sprite> { roomDesign.InteriorSprite, roomDesign.LogoSprite, roomDesign.ConstructionSprite };
            var animations = new List<Animation>();
            foreach (var roomDesignSprite in roomDesignSpriteList.ToArray())
            {
                if (roomDesignSprite.RoomDesignId != roomDesign.RoomDesignId)
                    continue;
                sprites.Add(SpriteManager.Instance.GetSpriteById(roomDesignSprite.SpriteId));
                // An AnimationId of zero means the entry has no animation, so no lookup is made.
                if (roomDesignSprite.AnimationId != 0)
                    animations.Add(AnimationManager.Instance.GetAnimationByID(roomDesignSprite.AnimationId));
            }
            // A MissileDesignId of zero means no missile; only a nonzero id reaches the
            // MissileDesign property.
            MissileDesign missileDesign = roomDesign.MissileDesignId != 0 ? roomDesign.MissileDesign : null;
            if (missileDesign != null)
                animations.AddRange(new[] { missileDesign.LaunchAnimation, missileDesign.Animation, missileDesign.HitAnimation });
            foreach (var animation in animations)
            {
                if (animation != null)
                    sprites.AddRange(animation.AnimationSprites);
            }
            var fileIds = new HashSet<int>();
            foreach (var sprite in sprites)
            {
                if (sprite != null)
                    fileIds.Add(sprite.ImageFileId);
            }
            return FileManager.Instance.GetFilesToDownload(fileIds);
        }

        /// <summary>
        /// Builds entities for every room and crew member of the ship, then calls del with the ship
        /// if one was given.
        /// </summary>
        public void CreateRooms(ShipEntity shipEntity, Ship.ShipDelegate del, RoomManager.RoomButtonClickDelegate roomClickDel, GameObject inventoryRoomList)
        {
            Ship ship = shipEntity.ship;
            foreach (Room room in ship.Rooms.ToArray())
            {
                // Each room gets a back-reference to its ship before any entity is made for it.
                room.ship = ship;
                // Placed rooms get entities on the ship's room layer and are tracked in
                // roomEntities. Inventory rooms go to the inventory list only when one is
                // supplied, and are skipped otherwise.
                if (room.RoomStatus != RoomStatus.Inventory)
                {
                    shipEntity.roomEntities.Add(RoomEntity.Create(room, shipEntity.roomLayer.transform, roomClickDel));
                }
                else if (inventoryRoomList != null)
                {
                    CreateRoomInInventory(shipEntity, room, room.RoomDesign, roomClickDel, inventoryRoomList);
                }
            }
            MainSceneUIManager uiManager = TempSingleton<MainSceneUIManager>.Instance;
            foreach (Character character in ship.Characters.ToArray())
            {
                // Inventory rooms are never added to roomEntities. So crew in those rooms, crew
                // with RoomId 0, and crew whose room is not found all get no entity.
                RoomEntity roomEntity = shipEntity.roomEntities.Find(r => r.room.RoomId == character.RoomId);
                if (character.RoomId == 0 || roomEntity == null)
                {
                    continue;
                }
                character.ship = ship;
                // The crew click handler comes from the main scene UI when it exists; otherwise
                // the entity is created with no handler.
                CharacterEntity characterEntity = CharacterEntity.Create(character, shipEntity.characterLayer.transform, uiManager != null ? uiManager.CrewInputEvent : (CharacterManager.CrewButtonClickDelegate)null);
                shipEntity.characterEntities.Add(characterEntity);
                // The character is registered with the ship entity and placed in its room before
                // its animation is initialized.
                roomEntity.AddCharacter(characterEntity);
                characterEntity.InitializeAnimation();
            }
            if (del != null)
            {
                del(ship);
            }
        }

        /// <summary>
        /// Turns a room into an inventory entry of the given design, overwriting its status and
        /// design id. The entity is parented under inventoryRoomList instead of the ship's room
        /// layer and is not added to shipEntity.roomEntities.
        /// </summary>
        public void CreateRoomInInventory(ShipEntity shipEntity, Room room, RoomDesign roomDesign, RoomManager.RoomButtonClickDelegate roomClickDel, GameObject inventoryRoomList)
        {
            room.ship = shipEntity.ship;
            room.RoomStatus = RoomStatus.Inventory;
            room.RoomDesignId = roomDesign.RoomDesignId;
            RoomEntity roomEntity = RoomEntity.Create(room, inventoryRoomList.transform, roomClickDel);
            roomEntity.transform.localPosition = Vector3.zero;
            // Moving it to the first sibling places the newest inventory room ahead of the
            // existing ones in the list's hierarchy order.
            roomEntity.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// No completion callback is passed, so on failure PostShipAction shows its error popup
        /// when the main scene UI is present. On success the server reply updates the room through
        /// ShipManager.
        /// </summary>
        public void UpgradeRoom(int roomId, int upgradeRoomDesignId)
        {
            WWWForm form = new WWWForm();
            form.AddField("roomId", roomId);
            form.AddField("upgradeRoomDesignId", upgradeRoomDesignId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            ShipManager.Instance.PostShipAction("/RoomService/UpgradeRoom", form, null);
        }

        /// <summary>
        /// Applies a design change to the local room and its entity only; no request is sent.
        /// </summary>
        public void ReplaceRoom(Ship ship, RoomEntity roomEntity, RoomDesign newRoomDesign, bool upgrading)
        {
            Room room = roomEntity.room;
            room.ship = ship;
            room.RoomDesignId = newRoomDesign.RoomDesignId;
            // Without upgrading, the room status is left as it was and only the design id changes.
            if (upgrading)
            {
                room.RoomStatus = RoomStatus.Upgrading;
            }
            // After the entity refreshes for the new design, each friendly character is added
            // again. The loop runs over a ToArray copy, so it is unaffected if AddCharacter
            // changes friendlyCharactersInRoom.
            roomEntity.UpdateRoom();
            foreach (CharacterEntity characterEntity in roomEntity.friendlyCharactersInRoom.ToArray())
            {
                roomEntity.AddCharacter(characterEntity);
            }
            roomEntity.CheckNotifications();
        }

        /// <summary>
        /// itemDesignIds and startDateString go to the server as given. completeAction receives
        /// null on success or the error otherwise; when it is null, failures fall back to
        /// PostShipAction's popup.
        /// </summary>
        public void BuyMissile(int roomId, string itemDesignIds, string startDateString, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("roomId", roomId);
            form.AddField("itemDesignIds", itemDesignIds);
            form.AddField("startDate", startDateString);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            ShipManager.Instance.PostShipAction("/RoomService/BuyMissile", form, completeAction);
        }

        public void RushMissileBuild(int roomId)
        {
            WWWForm form = new WWWForm();
            form.AddField("roomId", roomId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            ShipManager.Instance.PostShipAction("/RoomService/RushMissileBuild", form, null);
        }

        public void DownloadRoomDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadRoomDesigns(Configuration.Instance.ServerUrl + "/RoomService/ListRoomDesigns", del, failAction));
        }

        private IEnumerator DownloadRoomDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("RoomDesigns.txt", w.text);

                // Parsing pushes onto the stack, so it is emptied first to avoid a second copy of
                // every design.
                roomDesignStack.Clear();
                ReadXML(url, del, w.text, "RoomDesigns", ParseRoomDesigns, failAction);
            }
        }

        private void ParseRoomDesigns(string xml)
        {
            var list = PSObject.DeserializeList<RoomDesign>(xml, "RoomDesign");
            // Pushing from the last element down leaves list[0] on top, so designs sent as A, B, C
            // pop as A, B, C.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                roomDesignStack.Push(list[i]);
            }

            // The version write is queued with SendTaskToMainThread because PlayerPrefs belongs to
            // Unity's main thread.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("RoomDesignVersion", (float)SystemManager.Instance.settings.RoomDesignVersion);
            });
        }

        /// <summary>
        /// Rebuilds the stack from RoomDesigns.txt written by the download path; no failAction is
        /// passed to ReadXML.
        /// </summary>
        public void LoadRoomDesigns(SimpleManager.DownloadDelegate del)
        {
            roomDesignStack.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/RoomService/ListRoomDesigns", del, LoadXML("RoomDesigns.txt"), "RoomDesigns", ParseRoomDesigns);
        }

        public void DownloadMissileDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadMissileDesigns(Configuration.Instance.ServerUrl + "/RoomService/ListMissileDesigns", del, failAction));
        }

        private IEnumerator DownloadMissileDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("MissileDesigns.txt", w.text);

                // Same clear-then-append order as the other catalogues; each Load method clears
                // its collection the same way before reading the saved file.
                missileDesignList.Clear();
                ReadXML(url, del, w.text, "MissileDesigns", ParseMissileDesigns, failAction);
            }
        }

        private void ParseMissileDesigns(string xml)
        {
            missileDesignList.AddRange(PSObject.DeserializeList<MissileDesign>(xml, "MissileDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("MissileDesignVersion", (float)SystemManager.Instance.settings.MissileDesignVersion);
            });
        }

        public void LoadMissileDesigns(SimpleManager.DownloadDelegate del)
        {
            missileDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/RoomService/ListMissileDesigns", del, LoadXML("MissileDesigns.txt"), "MissileDesigns", ParseMissileDesigns);
        }

        public void DownloadRoomDesignSprites(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadRoomDesignSprites(Configuration.Instance.ServerUrl + "/RoomDesignSpriteService/ListRoomDesignSprites", del, failAction));
        }

        private IEnumerator DownloadRoomDesignSprites(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("RoomDesignSprites.txt", w.text);

                roomDesignSpriteList.Clear();
                ReadXML(url, del, w.text, "RoomDesignSprites", ParseRoomDesignSprites, failAction);
            }
        }

        private void ParseRoomDesignSprites(string xml)
        {
            roomDesignSpriteList.AddRange(PSObject.DeserializeList<RoomDesignSprite>(xml, "RoomDesignSprite"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("RoomDesignSpriteVersion", (float)SystemManager.Instance.settings.RoomDesignSpriteVersion);
            });
        }

        public void LoadRoomDesignSprites(SimpleManager.DownloadDelegate del)
        {
            roomDesignSpriteList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/RoomDesignSpriteService/ListRoomDesignSprites", del, LoadXML("RoomDesignSprites.txt"), "RoomDesignSprites", ParseRoomDesignSprites);
        }

        public void DownloadRoomDesignPurchases(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadRoomDesignPurchases(Configuration.Instance.ServerUrl + "/RoomService/ListRoomDesignPurchase", del, failAction));
        }

        private IEnumerator DownloadRoomDesignPurchases(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("RoomDesignPurchases.txt", w.text);

                roomDesignPurchaseList.Clear();
                ReadXML(url, del, w.text, "RoomDesignPurchases", ParseRoomDesignPurchases, failAction);
            }
        }

        private void ParseRoomDesignPurchases(string xml)
        {
            roomDesignPurchaseList.AddRange(PSObject.DeserializeList<RoomDesignPurchase>(xml, "RoomDesignPurchase"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("RoomDesignPurchaseVersion", (float)SystemManager.Instance.settings.RoomDesignPurchaseVersion);
            });
        }

        public void LoadRoomDesignPurchases(SimpleManager.DownloadDelegate del)
        {
            roomDesignPurchaseList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/RoomService/ListRoomDesignPurchase", del, LoadXML("RoomDesignPurchases.txt"), "RoomDesignPurchases", ParseRoomDesignPurchases);
        }

        public void DownloadCraftDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadCraftDesigns(Configuration.Instance.ServerUrl + "/RoomService/ListCraftDesigns", del, failAction));
        }

        private IEnumerator DownloadCraftDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("CraftDesigns.txt", w.text);

                craftDesignList.Clear();
                ReadXML(url, del, w.text, "CraftDesigns", ParseCraftDesigns, failAction);
            }
        }

        private void ParseCraftDesigns(string xml)
        {
            craftDesignList.AddRange(PSObject.DeserializeList<CraftDesign>(xml, "CraftDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("CraftDesignVersion", (float)SystemManager.Instance.settings.CraftDesignVersion);
            });
        }

        public void LoadCraftDesigns(SimpleManager.DownloadDelegate del)
        {
            craftDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/RoomService/ListCraftDesigns", del, LoadXML("CraftDesigns.txt"), "CraftDesigns", ParseCraftDesigns);
        }

        /// <summary>
        /// The player's rooms are not stored in this manager. They reach the caller as a Stack
        /// through DownloadStackDelegate, and are neither saved to a file nor loadable from one.
        /// </summary>
        public void DownloadRooms(SimpleManager.DownloadStackDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadRooms(Configuration.Instance.ServerUrl + "/RoomService/ListRoomsViaAccessToken?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadRooms(string url, SimpleManager.DownloadStackDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                // On a network error the delegate gets a null stack.
                del(null, w.url, w.error, false, failAction);
            }
            else
            {
                // list is set by the parse lambda given to ReadXML, and the completion wrapper
                // reads it when ReadXML reports success. So the parse has to run before the
                // completion.
                List<Room> list = null;
                SimpleManager.DownloadDelegate complete = (completeUrl, message, success, fail) =>
                {
                    // A failed read yields an empty stack rather than null. On success, rooms are
                    // pushed in reverse so they pop in server order.
                    Stack roomStack = new Stack();
                    if (success)
                    {
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            roomStack.Push(list[i]);
                        }
                    }
                    del(roomStack, completeUrl, message, success, fail);
                };
                ReadXML(url, complete, w.text, "Rooms", xml => list = PSObject.DeserializeList<Room>(xml, "Room"), failAction);
            }
        }

        /// <summary>
        /// Lists the actions for the given ship. Unlike the catalogues, these are not saved to a
        /// file and have no Load counterpart.
        /// </summary>
        public void DownloadRoomActions(SimpleManager.DownloadDelegate del, int shipId, Action failAction = null)
        {
            StartCoroutine(DownloadRoomActions(Configuration.Instance.ServerUrl + "/RoomService/ListRoomActions?shipId=" + shipId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadRoomActions(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Cleared only after a successful response, so a network error keeps the previous
                // actions.
                roomActionList.Clear();
                ReadXML(url, del, w.text, "RoomActions", ParseRoomActions, failAction);
            }
        }

        private void ParseRoomActions(string xml)
        {
            roomActionList.AddRange(PSObject.DeserializeList<RoomAction>(xml, "RoomAction"));
        }
    }
}
