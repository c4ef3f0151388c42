/*
 * Keeps character designs, the user's characters and character actions from the server, and moves
 * crew entities between ship rooms and the inventory list. Designs are downloaded and saved to
 * CharacterDesigns.txt or loaded from that file, and each design's parts are parsed from its own
 * element. The user's characters are handed to the caller as a Stack, and actions are fetched for
 * one ship. Upgrade, move and delete post a form from CharacterForm through the ship manager. The
 * scene methods only rearrange entities locally, and LeaveRoom takes an entity out of its old room
 * before it is placed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Xml;

namespace PixelStarships
{
    public class CharacterManager : SingletonManager<CharacterManager>
    {
        /// <summary>
        /// Filled by ParseCharacterDesigns and cleared before each download or load.
        /// </summary>
        public List<CharacterDesign> characterDesignList = new List<CharacterDesign>();
        /// <summary>
        /// Replaced as a whole only when a character download succeeds.
        /// </summary>
        public List<Character> allCharacters = new List<Character>();
        /// <summary>
        /// Cleared before each action download. It is never saved to a file, so there is no
        /// load-from-file path for it.
        /// </summary>
        public List<CharacterAction> characterActionList = new List<CharacterAction>();

        public delegate void CrewButtonClickDelegate(GameObject crew, EventTriggerType type, PointerEventData data);

        protected CharacterManager()
        {
        }

        /// <summary>
        /// Linear search returning the first match, or null.
        /// </summary>
        public CharacterDesign GetCharacterDesignByID(int characterDesignId)
        {
            foreach (var characterDesign in characterDesignList.ToArray())
            {
                if (characterDesign.CharacterDesignId == characterDesignId)
                    return characterDesign;
            }
            return null;
        }

        /// <summary>
        /// Collects the file ids a design needs: its profile sprite, the four sprites of each part,
        /// and its tap and action sounds. It then asks FileManager which of those files are missing
        /// or outdated. The HashSet drops repeated ids, for example when two sprites share one
        /// image file. Null sprites are skipped. Sound ids are added as they are; an id with no
        /// listed file yields nothing, because GetFilesToDownload only checks files in its list.
        /// </summary>
        public Stack GetRequiredFileIDStackForCharacterDesign(CharacterDesign characterDesign)
        {
            var sprites = new List<Sprite> { characterDesign.ProfileSprite };
            foreach (var part in characterDesign.CharacterParts.ToArray())
            {
                sprites.AddRange(new[] { part.StandardSprite, part.StandardBorderSprite, part.ActionSprite, part.ActionBorderSprite });
            }
            var fileIds = new HashSet<int> { characterDesign.TapSoundFileId, characterDesign.ActionSoundFileId };
            foreach (var sprite in sprites)
            {
                if (sprite != null)
                    fileIds.Add(sprite.ImageFileId);
            }
            return FileManager.Instance.GetFilesToDownload(fileIds);
        }

        public void UpgradeCharacter(CharacterEntity characterEntity, Action<ServerMessage> completeAction)
        {
            ShipManager.Instance.PostShipAction("/CharacterService/UpgradeCharacter", CharacterForm(characterEntity.Character.CharacterId), completeAction);
        }

        /// <summary>
        /// Puts an entity back where its Character says. With a non-zero RoomId it goes into its
        /// current room, or else the ship room with the matching RoomId. Otherwise it goes to the
        /// inventory list, which is then re-sorted. Example: RoomId 0 sends it to the inventory
        /// even when CurrentRoom is set.
        /// </summary>
        public void ResetCrewPosition(CharacterEntity characterEntity, ShipEntity shipEntity)
        {
            // Enabled again whichever branch runs, so pointer events reach the entity again.
            characterEntity.container.GetComponent<EventTrigger>().enabled = true;
            RoomEntity roomEntity = characterEntity.CurrentRoom != null ? characterEntity.CurrentRoom : shipEntity.roomEntities.Find(r => r.room != null && r.room.RoomId == characterEntity.Character.RoomId);
            if (characterEntity.Character.RoomId != 0 && roomEntity != null)
            {
                // Parenting with worldPositionStays false keeps the old local values, so the scale
                // is set to one afterwards to show the entity at the layer's own scale.
                characterEntity.transform.SetParent(shipEntity.characterLayer.transform, false);
                characterEntity.transform.localScale = Vector3.one;
                roomEntity.AddCharacter(characterEntity);
            }
            else
            {
                // In the inventory the local position is also reset to zero, and SortCrewList then
                // orders the list with this entity in it.
                characterEntity.transform.SetParent(TempSingleton<MainSceneUIManager>.Instance.inventoryCharacterList.transform, false);
                characterEntity.transform.localScale = Vector3.one;
                characterEntity.transform.localPosition = Vector3.zero;
                TempSingleton<MainSceneUIManager>.Instance.SortCrewList();
            }
        }

        /// <summary>
        /// Only tells the server; no entity is moved here.
        /// </summary>
        public void MoveCharacterToRoom(int characterId, int roomId, Action<ServerMessage> completeAction)
        {
            WWWForm form = CharacterForm(characterId);
            form.AddField("roomId", roomId);
            ShipManager.Instance.PostShipAction("/CharacterService/MoveCharacter", form, completeAction);
        }

        /// <summary>
        /// Local move only. LeaveRoom runs first so the old room no longer lists the entity. The
        /// ship's entity list gains the entity only if it is not already there.
        /// </summary>
        public void MoveCrewToRoom(CharacterEntity characterEntity, RoomEntity roomEntity, ShipEntity shipEntity)
        {
            LeaveRoom(characterEntity);
            characterEntity.transform.SetParent(shipEntity.characterLayer.transform, false);
            characterEntity.transform.localScale = Vector3.one;
            characterEntity.container.GetComponent<EventTrigger>().enabled = true;
            roomEntity.AddCharacter(characterEntity);
            if (!shipEntity.characterEntities.Contains(characterEntity))
            {
                shipEntity.characterEntities.Add(characterEntity);
            }
        }

        /// <summary>
        /// Local only: no request is sent. RoomId is set to 0 both on every ship Character with the
        /// same id and on the entity's own Character, which need not be the same object.
        /// </summary>
        public void StoreCharacter(CharacterEntity characterEntity, Ship ship)
        {
            LeaveRoom(characterEntity);
            foreach (Character character in ship.Characters.ToArray())
            {
                if (character.CharacterId == characterEntity.Character.CharacterId)
                    character.RoomId = 0;
            }
            characterEntity.Character.RoomId = 0;
            // Parenting with worldPositionStays true keeps the entity's world position and scale
            // as it moves into the inventory list.
            characterEntity.transform.SetParent(TempSingleton<MainSceneUIManager>.Instance.inventoryCharacterList.transform, true);
            characterEntity.container.GetComponent<EventTrigger>().enabled = true;
        }

        public void DeleteCharacter(int characterId, Action<ServerMessage> completeAction)
        {
            ShipManager.Instance.PostShipAction("/CharacterService/DeleteCharacter", CharacterForm(characterId), completeAction);
        }

        /// <summary>
        /// Joins the character to the ship if it is not already there and marks it unplaced with
        /// RoomId 0. It then creates its entity under the given inventory list. Donated characters
        /// also start their donation timer.
        /// </summary>
        public void CreateNonStandardCrew(ShipEntity shipEntity, GameObject inventoryCharacterList, Character character, CharacterManager.CrewButtonClickDelegate crewClickDel, bool isEnemy)
        {
            if (!shipEntity.ship.Characters.Contains(character))
            {
                shipEntity.ship.Characters.Add(character);
            }
            character.ship = shipEntity.ship;
            character.RoomId = 0;
            CharacterEntity characterEntity = CharacterEntity.Create(character, inventoryCharacterList.transform, crewClickDel);
            shipEntity.characterEntities.Add(characterEntity);
            if (character.IsDonated)
            {
                characterEntity.StartDonationTimer();
            }
        }

        /// <summary>
        /// Clears the entity's current and target rooms. If the old room's friendly list held the
        /// entity, each remaining friendly character is passed to AddCharacter again. When Remove
        /// finds nothing, the room is left untouched.
        /// </summary>
        private void LeaveRoom(CharacterEntity characterEntity)
        {
            RoomEntity roomEntity = characterEntity.CurrentRoom;
            characterEntity.CurrentRoom = null;
            characterEntity.TargetRoom = null;
            if (roomEntity != null && roomEntity.friendlyCharactersInRoom.Remove(characterEntity))
            {
                foreach (CharacterEntity other in roomEntity.friendlyCharactersInRoom.ToArray())
                {
                    roomEntity.AddCharacter(other);
                }
            }
        }

        /// <summary>
        /// Shared form for upgrade, move and delete: the character id plus the access token.
        /// </summary>
        private WWWForm CharacterForm(int characterId)
        {
            WWWForm form = new WWWForm();
            form.AddField("characterId", characterId);
            form.AddField("accessToken", UserManager.Instance.userLogin.accessToken);
            return form;
        }

        public void DownloadCharacterDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadCharacterDesigns(Configuration.Instance.ServerUrl + "/CharacterService/ListAllCharacterDesigns", del, failAction));
        }

        private IEnumerator DownloadCharacterDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // On a network error the delegate gets success false, and the design list keeps its
            // earlier contents.
            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Saved before parsing so that LoadCharacterDesigns can read the same text later.
                SaveXml("CharacterDesigns.txt", w.text);

                characterDesignList.Clear();
                ReadXML(url, del, w.text, "CharacterDesigns", ParseCharacterDesigns, failAction);
            }
        }

        /// <summary>
        /// Each CharacterDesign element is read twice: once for the design's own fields and once
        /// for the CharacterPart elements inside it, so each design gets only its own parts. The
        /// version is then stored through the main thread, where Unity's PlayerPrefs must be used.
        /// </summary>
        private void ParseCharacterDesigns(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            foreach (XmlElement element in document.GetElementsByTagName("CharacterDesign"))
            {
                var characterDesign = PSObject.Deserialize<CharacterDesign>(element.OuterXml);
                characterDesign.CharacterParts = PSObject.DeserializeList<CharacterPart>(element.OuterXml, "CharacterPart");
                characterDesignList.Add(characterDesign);
            }

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("CharacterDesignVersion", (float)SystemManager.Instance.settings.CharacterDesignVersion);
            });
        }

        /// <summary>
        /// Parses the copy saved by the last download; the URL is only passed on to ReadXML.
        /// </summary>
        public void LoadCharacterDesigns(SimpleManager.DownloadDelegate del)
        {
            characterDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/CharacterService/ListAllCharacterDesigns", del, LoadXML("CharacterDesigns.txt"), "CharacterDesigns", ParseCharacterDesigns);
        }

        public void DownloadCharacters(SimpleManager.DownloadStackDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadCharacters(Configuration.Instance.ServerUrl + "/CharacterService/ListAllCharactersOfUser?accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        /// <summary>
        /// Characters are not saved to a file. On a network error the delegate gets a null stack.
        /// </summary>
        private IEnumerator DownloadCharacters(string url, SimpleManager.DownloadStackDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(null, w.url, w.error, false, failAction);
            }
            else
            {
                List<Character> list = null;
                // Reads list, which the parse lambda below sets, so it depends on that lambda
                // having run before a successful completion. On failure allCharacters is left
                // unchanged and an empty stack is passed on.
                SimpleManager.DownloadDelegate complete = (completeUrl, message, success, fail) =>
                {
                    Stack characterStack = new Stack();
                    if (success)
                    {
                        allCharacters.Clear();
                        allCharacters.AddRange(list);
                        // Pushes from last to first, so the first character ends on top. Example:
                        // list A, B, C is pushed as C, B, A, and popping then gives A first.
                        for (int i = list.Count - 1; i >= 0; i--)
                        {
                            characterStack.Push(list[i]);
                        }
                    }
                    del(characterStack, completeUrl, message, success, fail);
                };
                ReadXML(url, complete, w.text, "Characters", xml => list = PSObject.DeserializeList<Character>(xml, "Character"), failAction);
            }
        }

        public void DownloadCharacterActions(SimpleManager.DownloadDelegate del, int shipId, Action failAction = null)
        {
            // The ship id and the access token both travel in the query string.
            StartCoroutine(DownloadCharacterActions(Configuration.Instance.ServerUrl + "/CharacterService/ListCharacterActions?shipId=" + shipId + "&accessToken=" + UserManager.Instance.userLogin.accessToken, del, failAction));
        }

        private IEnumerator DownloadCharacterActions(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                characterActionList.Clear();
                ReadXML(url, del, w.text, "CharacterActions", ParseCharacterActions, failAction);
            }
        }

        /// <summary>
        /// Appends with no PlayerPrefs version write, unlike the design parsers.
        /// </summary>
        private void ParseCharacterActions(string xml)
        {
            characterActionList.AddRange(PSObject.DeserializeList<CharacterAction>(xml, "CharacterAction"));
        }
    }
}
