/*
 * Builds and updates the on-screen view of one ship room. Create places the room on a grid of
 * 25-unit cells from its 1-based Row and Column. It then sizes and paints the room through
 * UpdateRoom, adds module, notification-icon and smoke children, and forwards pointer events to
 * the room delegate. AddCharacter keeps a per-room list of crew entities, and each entity's index
 * in that list fixes its horizontal slot. CheckNotifications and CollectResources switch the
 * notification icon on and off from the room's state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class RoomEntity : MonoBehaviour
    {
        /// <summary>
        /// Grid unit shared by room placement, room size and crew size.
        /// </summary>
        public const float CellSize = 25f;
        private static readonly EventTriggerType[] InputTypes = { EventTriggerType.PointerEnter, EventTriggerType.PointerExit, EventTriggerType.PointerDown, EventTriggerType.PointerUp, EventTriggerType.PointerClick, EventTriggerType.BeginDrag, EventTriggerType.Drag, EventTriggerType.EndDrag };

        public Room room;
        public List<CharacterEntity> friendlyCharactersInRoom = new List<CharacterEntity>();
        public GameObject moduleContainer;
        public Image image;
        public GameObject notificationIcon;
        public GameObject smoke;

        public static RoomEntity Create(Room room, Transform parent, RoomManager.RoomButtonClickDelegate roomClickDel)
        {
            GameObject roomObject = ShipEntity.CreateChild("Room" + room.RoomId, parent);
            RoomEntity entity = roomObject.AddComponent<RoomEntity>();
            entity.room = room;
            entity.image = roomObject.AddComponent<Image>();
            RectTransform rect = roomObject.GetComponent<RectTransform>();
            // With a top-left pivot, anchoredPosition is the room's top-left corner. Row and
            // column are 1-based and y grows upward, so column 3, row 2 gives (50, -25).
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2((room.Column - 1) * CellSize, -(room.Row - 1) * CellSize);
            // Sizing happens here. When the room has no design, the object keeps its default size
            // and image.
            entity.UpdateRoom();
            entity.moduleContainer = ShipEntity.CreateChild("ModuleContainer", roomObject.transform);
            entity.notificationIcon = ShipEntity.CreateChild("NotificationIcon", roomObject.transform, false);
            entity.notificationIcon.AddComponent<Image>();
            entity.smoke = ShipEntity.CreateChild("Smoke", roomObject.transform, false);
            entity.smoke.AddComponent<Image>();
            roomObject.AddComponent<EventTrigger>();
            if (roomClickDel != null)
            {
                foreach (EventTriggerType type in InputTypes)
                {
                    Singleton<SharedManager>.Instance.SetEventTrigger(roomObject, type, data => roomClickDel(roomObject, type, data as PointerEventData));
                }
            }
            return entity;
        }

        public void UpdateRoom()
        {
            RoomDesign design = room.RoomDesign;
            if (design != null)
            {
                // A design 3 columns by 2 rows gives a 75 x 50 room. A room being upgraded shows
                // the construction sprite, and any other room shows its interior.
                GetComponent<RectTransform>().sizeDelta = new Vector2(design.Columns * CellSize, design.Rows * CellSize);
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(image, room.RoomStatus == RoomStatus.Upgrading ? design.ConstructionSprite : design.InteriorSprite);
            }
        }

        /// <summary>
        /// A character already in the list is not added again, so re-adding it keeps its slot. The
        /// character's RoomId is updated to match the view, and TargetRoom is cleared because the
        /// move is complete.
        /// </summary>
        public void AddCharacter(CharacterEntity characterEntity)
        {
            if (!friendlyCharactersInRoom.Contains(characterEntity))
            {
                friendlyCharactersInRoom.Add(characterEntity);
            }
            characterEntity.CurrentRoom = this;
            characterEntity.TargetRoom = null;
            characterEntity.Character.RoomId = room.RoomId;
            RectTransform rect = GetComponent<RectTransform>();
            float height = characterEntity.GetComponent<RectTransform>().sizeDelta.y;
            int slot = friendlyCharactersInRoom.IndexOf(characterEntity);
            // Slot n is centred at (n + 0.5) cells from the room's left edge, so slot 0 is at 12.5
            // and slot 1 at 37.5. For y, take a 50-high room and a 37.5-high character. The offset
            // is min(37.5, 50) / 2 - 50 = -31.25 from the room's top.
            characterEntity.transform.position = transform.position + new Vector3((slot + 0.5f) * CellSize, Mathf.Min(height, rect.sizeDelta.y) / 2f - rect.sizeDelta.y, 0f);
        }

        /// <summary>
        /// Only rooms with Normal status can notify. A council room notifies while the user has no
        /// alliance (AllianceId 0). A missile or craft factory with capacity notifies while no
        /// items are queued. Every other case switches the icon off.
        /// </summary>
        public void CheckNotifications()
        {
            bool notify = false;
            if (room != null && room.RoomDesign != null && room.RoomStatus == RoomStatus.Normal)
            {
                RoomDesign design = room.RoomDesign;
                if (design.RoomType == RoomType.Council)
                {
                    notify = SingletonManager<UserManager>.Instance.user.AllianceId == 0;
                }
                else if (design.ManufactureCapacity > 0 && (design.ManufactureType == ItemType.Missile || design.ManufactureType == ItemType.Craft))
                {
                    notify = string.IsNullOrEmpty(room.ManufactureItemDesignIds);
                }
            }
            notificationIcon.SetActive(notify);
        }

        public void CollectResources(bool playEffect)
        {
            // Only mineral or gas producers with positive capacity collect. Any other room returns
            // without changing anything.
            if (room == null || room.RoomDesign == null || room.RoomDesign.ManufactureCapacity <= 0 ||
                (room.RoomDesign.ManufactureType != ItemType.Mineral && room.RoomDesign.ManufactureType != ItemType.Gas))
            {
                return;
            }
            // Resets ManufactureStartDate to the current time and hides the icon. The sound and
            // the 1.1x pop play only when playEffect is set.
            room.ManufactureStartDate = Singleton<SharedManager>.Instance.CurrentTime();
            notificationIcon.SetActive(false);
            if (playEffect)
            {
                SingletonManager<SoundManager>.Instance.PlaySound("collect.wav", transform.position);
                iTween.ScaleFrom(gameObject, iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1f), "time", 0.3f));
            }
        }

        public void CreateBuildSmokeParticles()
        {
            // Shows the smoke, then asks SharedManager to deactivate it after 2 seconds.
            smoke.SetActive(true);
            Singleton<SharedManager>.Instance.DelayDeactivate(smoke, 2f);
        }
    }
}
