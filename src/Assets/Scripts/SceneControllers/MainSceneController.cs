/*
 * Builds the player's home ship view. Start creates the ship entity and its rooms, adds crew that
 * no room placed, lists equipment items, runs each room's notification check and resumes any ship
 * upgrade timer. It then fits the zoom canvases over the ship and centres the view on it. Awake
 * resets the static menu and mouse flags so they do not carry over from an earlier visit.
 * noWarpAnimation is left alone here and is set by the scenes that return to this one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class MainSceneController : TempSingleton<MainSceneController>
    {
        public static bool subMenuOpened;
        public static bool selectionMenuOpened;
        public static bool ignoreMouse;
        public static bool noWarpAnimation;

        public ShipEntity playerShipEntity;
        public Camera focusCamera;
        public Canvas uiCanvas;
        public Canvas[] zoomCanvas;
        public GameObject viewPort;
        public float currentScale = 1f;
        public float zoomMin = 1f;

        /// <summary>
        /// The UI manager is looked up on every access rather than stored.
        /// </summary>
        private MainSceneUIManager UIManager
        {
            get { return TempSingleton<MainSceneUIManager>.Instance; }
        }

        private void Awake()
        {
            subMenuOpened = false;
            selectionMenuOpened = false;
            ignoreMouse = false;
        }

        private void Start()
        {
            MainSceneUIManager uiManager = UIManager;
            Ship ship = SingletonManager<ShipManager>.Instance.playerShip;
            playerShipEntity = ShipEntity.Create(ship, viewPort.transform);
            // A click on the ship's background clears the current selection.
            Singleton<SharedManager>.Instance.SetEventTrigger(playerShipEntity.clickDetector, EventTriggerType.PointerClick, data => UIManager.Deselect());
            SingletonManager<RoomManager>.Instance.CreateRooms(playerShipEntity, null, uiManager.RoomInputEvent, uiManager.inventoryRoomList);
            foreach (Character character in ship.Characters.ToArray())
            {
                // Crew with RoomId 0 that CreateRooms did not already give an entity are created
                // as non-standard crew in the inventory list. The Exists check keeps a character
                // from getting a second entity.
                if (character.RoomId == 0 && !playerShipEntity.characterEntities.Exists(e => e.Character == character))
                {
                    SingletonManager<CharacterManager>.Instance.CreateNonStandardCrew(playerShipEntity, uiManager.inventoryCharacterList, character, uiManager.CrewInputEvent, false);
                }
            }
            uiManager.SortCrewList();
            foreach (Item item in ship.itemList.ToArray())
            {
                // Only items whose design is known and is of type Equipment get an inventory
                // entry.
                if (item.ItemDesign != null && item.ItemDesign.ItemType == ItemType.Equipment)
                {
                    CreateEquipment(item);
                }
            }
            foreach (RoomEntity roomEntity in playerShipEntity.roomEntities.ToArray())
            {
                roomEntity.CheckNotifications();
            }
            // The upgrade timer resumes only when an upgrade target is set and time remains.
            if (ship.UpgradeShipDesignId != 0 && ship.UpgradeTimeRemaining > 0)
            {
                uiManager.DisplayShipUpgradeTimer();
                playerShipEntity.StartShipUpgradeTimer();
            }
            EnvelopCanvasOverShip();
            RefocusOnShip();
            uiManager.UpdateAllResourcePanels();
        }

        public void SetFocusTarget(GameObject target, bool animate = false)
        {
            // The offset from the target's rect centre to the camera is added to the viewPort,
            // which moves the target under the camera. Example: a target centre at (5,2), the
            // camera at (0,0) and the viewPort at (1,1) give a viewPort position of (-4,-1).
            Vector3 targetCentre = target.transform.position + (Vector3)target.GetComponent<RectTransform>().rect.center;
            Vector3 position = viewPort.transform.position + (focusCamera.transform.position - targetCentre);
            if (animate)
            {
                iTween.MoveTo(viewPort, iTween.Hash("position", position, "time", 0.5f));
            }
            else
            {
                viewPort.transform.position = position;
            }
        }

        /// <summary>
        /// Copies the ship's position and size onto every zoom canvas. Call it again if the ship
        /// entity's rect changes.
        /// </summary>
        public void EnvelopCanvasOverShip()
        {
            RectTransform shipRect = playerShipEntity.GetComponent<RectTransform>();
            foreach (Canvas canvas in zoomCanvas)
            {
                canvas.transform.position = shipRect.position;
                canvas.GetComponent<RectTransform>().sizeDelta = shipRect.sizeDelta;
            }
        }

        public void CreateEquipment(Item item)
        {
            GameObject entry = ShipEntity.CreateChild("Item" + item.ItemId, UIManager.inventoryEquipmentList.transform);
            Image image = entry.AddComponent<Image>();
            if (item.ItemDesign != null)
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(image, item.ItemDesign.ImageSprite, true);
            }
            entry.AddComponent<EventTrigger>();
            // Each entry shows the item's image and a Quantity text child. The EventTrigger is
            // added with no entries.
            ShipEntity.CreateChild("Quantity", entry.transform).AddComponent<Text>().text = item.Quantity.ToString();
        }

        public void GoToScene(string sceneName)
        {
            UIManager.GoToScene(sceneName);
        }

        public void SetCurrentScale(float scale)
        {
            // Scales the viewPort in x and y only, and records the value in currentScale.
            currentScale = scale;
            viewPort.transform.localScale = new Vector3(scale, scale, 1f);
        }

        public void RefocusOnShip()
        {
            SetFocusTarget(playerShipEntity.gameObject);
        }
    }
}
