/*
 * Builds and drives the on-screen object for a ship. Create assembles the hierarchy in code:
 * exterior and interior images sized from the design grid, an interior holding room and character
 * layers, a hidden transparent click detector, and hidden upgrade-timer widgets. The timer text
 * doubles as a rush button. StartShipUpgradeTimer shows the widgets and refreshes the countdown
 * once a second until no upgrade time remains. It then hides them and, for the player's ship,
 * tells the main scene UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class ShipEntity : MonoBehaviour
    {
        public Ship ship;
        /// <summary>
        /// Both lists start empty; Create does not fill them.
        /// </summary>
        public List<RoomEntity> roomEntities = new List<RoomEntity>();
        public List<CharacterEntity> characterEntities = new List<CharacterEntity>();
        public GameObject shipInterior;
        public GameObject shipExterior;
        public GameObject innerLayer;
        public GameObject roomLayer;
        public GameObject characterLayer;
        public GameObject clickDetector;
        public GameObject shipUpgradeTimerText;
        public GameObject shipUpgradeTimerBarFrame;
        /// <summary>
        /// The running countdown, kept so a restart can stop it first.
        /// </summary>
        private Coroutine upgradeTimer;

        public static GameObject CreateChild(string name, Transform parent, bool active = true)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            // worldPositionStays is false, so the child keeps its local layout values under the
            // parent.
            child.transform.SetParent(parent, false);
            child.SetActive(active);
            return child;
        }

        public static ShipEntity Create(Ship ship, Transform parent)
        {
            GameObject shipObject = CreateChild("Ship" + ship.ShipId, parent);
            ShipEntity entity = shipObject.AddComponent<ShipEntity>();
            entity.ship = ship;
            ShipDesign design = ship.ShipDesign;
            RectTransform rect = shipObject.GetComponent<RectTransform>();
            // A top-left pivot makes rows extend downward from the ship's origin.
            rect.pivot = new Vector2(0f, 1f);
            // For example, a 10-column, 8-row design gives 10 × CellSize by 8 × CellSize. With no
            // design the size is zero.
            rect.sizeDelta = design != null ? new Vector2(design.Columns * RoomEntity.CellSize, design.Rows * RoomEntity.CellSize) : Vector2.zero;
            entity.shipExterior = CreateChild("ShipExterior", shipObject.transform);
            Singleton<SharedManager>.Instance.SetImageWithUnitySprite(entity.shipExterior.AddComponent<Image>(), design != null ? design.ExteriorSprite : null);
            entity.shipInterior = CreateChild("ShipInterior", shipObject.transform);
            Singleton<SharedManager>.Instance.SetImageWithUnitySprite(entity.shipInterior.AddComponent<Image>(), design != null ? design.InteriorSprite : null);
            // These CanvasGroups let RoomInputEvent and DeselectRoom dim and restore the interior.
            entity.shipInterior.AddComponent<CanvasGroup>();
            entity.innerLayer = CreateChild("InnerLayer", entity.shipInterior.transform);
            entity.innerLayer.AddComponent<CanvasGroup>();
            // Later siblings draw on top, so characters render above rooms.
            entity.roomLayer = CreateChild("RoomLayer", entity.innerLayer.transform);
            entity.characterLayer = CreateChild("CharacterLayer", entity.innerLayer.transform);
            entity.clickDetector = CreateChild("ClickDetector", shipObject.transform, false);
            // A fully transparent image still catches raycasts. The detector starts inactive and
            // is enabled only while a room is selected.
            entity.clickDetector.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
            entity.clickDetector.AddComponent<EventTrigger>();
            entity.shipUpgradeTimerBarFrame = CreateChild("ShipUpgradeTimerBarFrame", shipObject.transform, false);
            entity.shipUpgradeTimerBarFrame.AddComponent<Image>();
            entity.shipUpgradeTimerText = CreateChild("ShipUpgradeTimerText", shipObject.transform, false);
            entity.shipUpgradeTimerText.AddComponent<Text>();
            // MainSceneUIManager is looked up at click time, so it must be loaded when the button
            // is pressed.
            entity.shipUpgradeTimerText.AddComponent<Button>().onClick.AddListener(() => TempSingleton<MainSceneUIManager>.Instance.RushShipUpgradeClicked());
            return entity;
        }

        public void StartShipUpgradeTimer()
        {
            // Stops an earlier countdown, so only one updates the text.
            if (upgradeTimer != null)
            {
                StopCoroutine(upgradeTimer);
            }
            upgradeTimer = StartCoroutine(ShipUpgradeTimer());
        }

        private IEnumerator ShipUpgradeTimer()
        {
            shipUpgradeTimerText.SetActive(true);
            shipUpgradeTimerBarFrame.SetActive(true);
            Text timerText = shipUpgradeTimerText.GetComponent<Text>();
            // The remaining time is read again on each pass. Checking once a second means the
            // widgets can hide up to a second after it reaches zero.
            while (ship.UpgradeTimeRemaining > 0)
            {
                // Rounded up, so 59.2 seconds shows as 00:01:00.
                timerText.text = Singleton<SharedManager>.Instance.ConvertTimeToString((int)Math.Ceiling(ship.UpgradeTimeRemaining), TimeFormat.NoSuffix);
                yield return new WaitForSeconds(1f);
            }
            timerText.text = string.Empty;
            shipUpgradeTimerText.SetActive(false);
            shipUpgradeTimerBarFrame.SetActive(false);
            upgradeTimer = null;
            MainSceneUIManager uiManager = TempSingleton<MainSceneUIManager>.Instance;
            // Only the player's ship notifies the UI, and only when a MainSceneUIManager is
            // loaded.
            if (uiManager != null && ship == SingletonManager<ShipManager>.Instance.playerShip)
            {
                uiManager.ShipUpgradeComplete();
            }
        }
    }
}
