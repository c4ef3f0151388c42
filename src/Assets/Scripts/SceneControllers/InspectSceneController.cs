/*
 * Shows another player's ship. Start requests InspectShip for the static inspectedUserId with the
 * player's access token, and the coroutine parses the reply into targetUser and targetShip. It
 * then builds the ship entity with its interior hidden, has the UI manager create the rooms and
 * wire hover events on the crew, and downloads the image files the view needs before updating the
 * UI. Any request error shows an error panel whose confirm button returns to the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    public class InspectSceneController : MonoBehaviour
    {
        /// <summary>
        /// Only hover events are used: each crew container gets one trigger for each type in this
        /// array.
        /// </summary>
        private static readonly EventTriggerType[] CrewInputTypes = { EventTriggerType.PointerEnter, EventTriggerType.PointerExit };

        /// <summary>
        /// This is static so the caller can set which user to inspect before loading this scene.
        /// </summary>
        public static int inspectedUserId;
        public User targetUser;
        public Ship targetShip;
        public ShipEntity targetShipEntity;
        public GameObject viewPort;
        public GameObject background;

        private void Start()
        {
            StartCoroutine(DownloadTargetShip(Configuration.Instance.ServerUrl + "/ShipService/InspectShip?userId=" + inspectedUserId + "&accessToken=" + UserManager.Instance.userLogin.accessToken));
        }

        private IEnumerator DownloadTargetShip(string url)
        {
            WWW w = new WWW(url);

            yield return w;

            // On an error the coroutine stops before parsing, so targetUser and targetShip stay
            // unset.
            string error = SimpleManager.ErrorOf(w);
            if (error != null)
            {
                Debug.LogWarning(w.url + ": " + error);
                ShowError(error);
                yield break;
            }

            // The reply must contain a User element and a Ship element. Each one is passed on as
            // its own XML string.
            XElement answer = XElement.Parse(w.text);
            targetUser = PSObject.Deserialize<User>(answer.Element("User").ToString());
            targetShip = SingletonManager<BattleManager>.Instance.ParseShip(answer.Element("Ship").ToString());

            InspectSceneUIManager uiManager = TempSingleton<InspectSceneUIManager>.Instance;
            uiManager.InitializeUI();
            targetShipEntity = ShipEntity.Create(targetShip, viewPort.transform);
            targetShipEntity.shipInterior.GetComponent<CanvasGroup>().alpha = 0;
            uiManager.CreateRooms(targetShipEntity, ship =>
            {
                foreach (CharacterEntity characterEntity in targetShipEntity.characterEntities.ToArray())
                {
                    GameObject crew = characterEntity.gameObject;
                    // crew and type are captured on each pass of the loop, so each handler reports
                    // its own object and event type.
                    foreach (EventTriggerType type in CrewInputTypes)
                    {
                        Singleton<SharedManager>.Instance.SetEventTrigger(characterEntity.container, type, data => uiManager.CrewMouseEvent(crew, type, data as PointerEventData));
                    }
                }
            });
            uiManager.DownloadAssetFiles(RequiredFiles(), uiManager.UpdateUI);
        }

        /// <summary>
        /// Collects the alliance icon, the ship's exterior and interior, and each crew part's
        /// standard sprite. It removes duplicate image file ids with a HashSet, then asks
        /// FileManager which files still need downloading. Room design files are pushed on
        /// afterwards, skipping any the stack already contains.
        /// </summary>
        private Stack RequiredFiles()
        {
            List<Sprite> sprites = new List<Sprite> { targetUser.AllianceSprite };
            if (targetShip.ShipDesign != null)
            {
                sprites.Add(targetShip.ShipDesign.ExteriorSprite);
                sprites.Add(targetShip.ShipDesign.InteriorSprite);
            }
            foreach (Character character in targetShip.Characters)
            {
                foreach (CharacterPart part in character.parts)
                {
                    sprites.Add(part.StandardSprite);
                }
            }
            HashSet<int> fileIds = new HashSet<int>();
            foreach (Sprite sprite in sprites)
            {
                // Null sprites are skipped, so an id that does not resolve adds no file.
                if (sprite != null)
                {
                    fileIds.Add(sprite.ImageFileId);
                }
            }
            Stack files = SingletonManager<FileManager>.Instance.GetFilesToDownload(fileIds);
            foreach (Room room in targetShip.Rooms)
            {
                // Rooms with no design add no files.
                if (room.RoomDesign == null)
                {
                    continue;
                }
                foreach (File file in SingletonManager<RoomManager>.Instance.GetRequiredFileIDStackForRoomDesign(room.RoomDesign))
                {
                    if (!files.Contains(file))
                    {
                        files.Push(file);
                    }
                }
            }
            return files;
        }

        private void ShowError(string message)
        {
            InspectSceneUIManager uiManager = TempSingleton<InspectSceneUIManager>.Instance;
            uiManager.errorTitleText.text = LocalizationManager.Instance.GetLocalizedText("Oops");
            uiManager.errorMessageText.text = message;
            uiManager.errorPanel.SetActive(true);
            // Once an error is shown, the only way out of this scene is the confirm button. It
            // loads MainScene additively without the warp animation and hands it to
            // SharedManager.ChangeScene.
            uiManager.errorPanelConfirmButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                MainSceneController.noWarpAnimation = true;
                Singleton<SharedManager>.Instance.ChangeScene("MainScene", SceneManager.LoadSceneAsync("MainScene", LoadSceneMode.Additive));
            });
        }
    }
}
