/*
 * Builds and drives the on-screen view of one crew member from its Character data. Create
 * assembles a tree of UI objects under a crew object: a sprite container that receives pointer
 * events, plus a border, ground circle, bar, bubble, level-up icon and texts. It then fills them
 * from the character. While the object is active, two coroutines can run. Wander shifts the sprite
 * container to a random spot inside CurrentRoom every two seconds, and DonationTimer refreshes a
 * countdown once a second until the donation end date passes. Border and ground-circle colors are
 * only staged by their setters and become visible when ApplyGroupColor runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PixelStarships
{
    public class CharacterEntity : MonoBehaviour
    {
        /// <summary>
        /// Create forwards each of these pointer and drag events to the one click delegate and
        /// passes the event type along, so a single handler can tell hover, press, click and drag
        /// apart.
        /// </summary>
        private static readonly EventTriggerType[] InputTypes = { EventTriggerType.PointerEnter, EventTriggerType.PointerExit, EventTriggerType.PointerDown, EventTriggerType.PointerUp, EventTriggerType.PointerClick, EventTriggerType.BeginDrag, EventTriggerType.Drag, EventTriggerType.EndDrag };

        public Character Character;
        public RoomEntity CurrentRoom;
        public RoomEntity TargetRoom;
        public GameObject container;
        public GameObject groundCircle;
        public SortType sortType;
        public bool touchAble;
        public bool manualTargeting;
        public bool IsAlive;
        public float Hp;
        public float MaxHp;
        /// <summary>
        /// Set by AdventureRestartActionTimer to 10 divided by the character's stamina, with
        /// stamina floored at 1.
        /// </summary>
        public float actionTimer;
        public Image image;
        public GameObject border;
        public GameObject bar;
        public GameObject bubble;
        public GameObject levelUpIcon;
        public Text nameText;
        public Text levelText;
        public Text donationTimerText;
        /// <summary>
        /// Handles for the running coroutines, so a restart can stop the old run first. Each
        /// coroutine sets its handle back to null when it ends by itself.
        /// </summary>
        private Coroutine wanderRoutine;
        private Coroutine donationTimer;
        /// <summary>
        /// Staged colors: these stay white until the setters change them, and are only pushed onto
        /// the images by ApplyGroupColor.
        /// </summary>
        private Color borderColor = Color.white;
        private Color groundCircleColor = Color.white;

        /// <summary>
        /// Creates the crew object under parent and every child object the other methods use, so
        /// all fields are set before any of them is called. When crewClickDel is null, no pointer
        /// events are forwarded.
        /// </summary>
        public static CharacterEntity Create(Character character, Transform parent, CharacterManager.CrewButtonClickDelegate crewClickDel)
        {
            GameObject crew = ShipEntity.CreateChild("Crew" + character.CharacterId, parent);
            // The crew object is one cell wide and one and a half cells tall, so 25 x 37.5. Wander
            // later reads this width.
            crew.GetComponent<RectTransform>().sizeDelta = new Vector2(RoomEntity.CellSize, RoomEntity.CellSize * 1.5f);
            CharacterEntity entity = crew.AddComponent<CharacterEntity>();
            entity.Character = character;
            entity.IsAlive = true;
            // Both values start at the current HP stat, converted from double to float, so the
            // entity starts at full health.
            entity.MaxHp = entity.Hp = (float)character.currentStats.HP;
            entity.touchAble = true;
            entity.container = ShipEntity.CreateChild("Container", crew.transform);
            entity.image = entity.container.AddComponent<Image>();
            // The EventTrigger sits on the sprite container, which Wander moves, so touches follow
            // the visible sprite.
            entity.container.AddComponent<EventTrigger>();
            entity.border = NewImage("Border", entity.container.transform);
            entity.groundCircle = NewImage("GroundCircle", crew.transform);
            entity.bar = NewImage("Bar", crew.transform);
            entity.bubble = NewImage("Bubble", crew.transform);
            entity.levelUpIcon = NewImage("LevelUpIcon", crew.transform);
            entity.nameText = ShipEntity.CreateChild("NameText", crew.transform).AddComponent<Text>();
            entity.levelText = ShipEntity.CreateChild("LevelText", crew.transform).AddComponent<Text>();
            entity.donationTimerText = ShipEntity.CreateChild("DonationTimerText", crew.transform, false).AddComponent<Text>();
            if (crewClickDel != null)
            {
                foreach (EventTriggerType type in InputTypes)
                {
                    // C# gives each foreach pass its own copy of type, so each registered lambda
                    // reports the event it was registered for.
                    Singleton<SharedManager>.Instance.SetEventTrigger(entity.container, type, data => crewClickDel(crew, type, data as PointerEventData));
                }
            }
            // Draws the sprite and labels before returning, so the new entity never appears blank.
            entity.SetStandardSprite();
            entity.UpdateUI();
            return entity;
        }

        private static GameObject NewImage(string name, Transform parent)
        {
            GameObject child = ShipEntity.CreateChild(name, parent, false);
            child.AddComponent<Image>();
            return child;
        }

        /// <summary>
        /// Fills the name, then shows the stat picked by sortType as "&lt;enum name&gt;
        /// &lt;value&gt;". Any sortType not listed, including a level sort, falls back to
        /// Character.Level. The "0.#" format keeps at most one decimal and drops a trailing zero.
        /// For example, ATK 12.34 gives "ATK 12.3" and ATK 5.0 gives "ATK 5".
        /// </summary>
        public void UpdateUI()
        {
            nameText.text = Character.CharacterName;
            CharacterStats stats = Character.currentStats;
            double value;
            switch (sortType)
            {
                case SortType.HP: value = stats.HP; break;
                case SortType.ATK: value = stats.ATK; break;
                case SortType.RPR: value = stats.RPR; break;
                case SortType.ABL: value = stats.ABL; break;
                case SortType.STA: value = stats.STA; break;
                case SortType.PLT: value = stats.PLT; break;
                case SortType.SHL: value = stats.SHL; break;
                case SortType.ENG: value = stats.ENG; break;
                case SortType.WPN: value = stats.WPN; break;
                default: value = Character.Level; break;
            }
            levelText.text = sortType + " " + value.ToString("0.#");
        }

        /// <summary>
        /// Stops any running wander, then snaps the sprite container back to the centre even if no
        /// wander was running.
        /// </summary>
        public void StopWander()
        {
            if (wanderRoutine != null)
            {
                StopCoroutine(wanderRoutine);
                wanderRoutine = null;
            }
            container.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Resets the sprite, position and scale, then restarts wandering. StartCoroutine needs an
        /// active object, so an inactive entity gets no wander until this is called again while it
        /// is active.
        /// </summary>
        public void InitializeAnimation()
        {
            SetStandardSprite();
            StopWander();
            container.transform.localScale = Vector3.one;
            if (gameObject.activeInHierarchy)
            {
                wanderRoutine = StartCoroutine(Wander());
            }
        }

        /// <summary>
        /// Uses the first part's standard sprite. When the character has no parts, the image is
        /// left as it is.
        /// </summary>
        private void SetStandardSprite()
        {
            if (Character.parts != null && Character.parts.Count > 0)
            {
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(image, Character.parts[0].StandardSprite, true);
            }
        }

        /// <summary>
        /// Loops while the crew has a room. It waits first, so a freshly placed character stays
        /// centred for two seconds.
        /// </summary>
        private IEnumerator Wander()
        {
            while (CurrentRoom != null)
            {
                yield return new WaitForSeconds(2f);
                // CurrentRoom may have been cleared during the two-second wait, so it is checked
                // again before the room is read.
                if (CurrentRoom == null)
                {
                    break;
                }
                Rect room = CurrentRoom.GetComponent<RectTransform>().rect;
                float half = GetComponent<RectTransform>().sizeDelta.x / 2f;
                // These bounds are offsets from the entity's own x position to the room's left and
                // right edges, each moved in by half the entity width so the sprite stays inside.
                // For example, take a room at x 100 with rect.x 0 and width 75, an entity at x 110
                // and a half width of 12.5. Then left is 2.5 and right is 52.5.
                float left = CurrentRoom.transform.position.x + room.x + half - transform.position.x;
                float right = CurrentRoom.transform.position.x + room.x + room.width - half - transform.position.x;
                // A room no wider than the entity gives left >= right, so the sprite stays centred
                // instead of calling Range with reversed bounds.
                container.transform.localPosition = new Vector3(left < right ? UnityEngine.Random.Range(left, right) : 0f, 0f, 0f);
            }
            wanderRoutine = null;
        }

        public void SetBorderState(bool state)
        {
            border.SetActive(state);
        }

        public void SetBarState(bool state)
        {
            bar.SetActive(state);
        }

        /// <summary>
        /// Makes the bubble visible, then has iTween grow it from zero to its current scale over
        /// 0.3 seconds.
        /// </summary>
        public void ShowBubbleAnimation()
        {
            bubble.SetActive(true);
            iTween.ScaleFrom(bubble, iTween.Hash("scale", Vector3.zero, "time", 0.3f));
        }

        public void HideBubbleAnimation()
        {
            bubble.SetActive(false);
        }

        public void SetLevelUpIconState(bool state)
        {
            levelUpIcon.SetActive(state);
        }

        /// <summary>
        /// Refreshes the labels first, so the label that pops from double size already shows the
        /// new value.
        /// </summary>
        public void RunLevelUpEffect()
        {
            UpdateUI();
            iTween.ScaleFrom(levelText.gameObject, iTween.Hash("scale", new Vector3(2f, 2f, 1f), "time", 0.5f));
        }

        /// <summary>
        /// Squashes the sprite to 1.3 wide by 0.7 tall, and iTween eases it back to normal over 0.5
        /// seconds.
        /// </summary>
        public void PlayBounceAnimation()
        {
            iTween.ScaleFrom(container, iTween.Hash("scale", new Vector3(1.3f, 0.7f, 1f), "time", 0.5f));
        }

        /// <summary>
        /// Stops any earlier countdown so only one ever ticks. The label is updated once at once,
        /// so it is correct even when the object is inactive. A coroutine starts only if time
        /// remains and the object is active.
        /// </summary>
        public void StartDonationTimer()
        {
            if (donationTimer != null)
            {
                StopCoroutine(donationTimer);
                donationTimer = null;
            }
            if (UpdateDonationTimer() && gameObject.activeInHierarchy)
            {
                donationTimer = StartCoroutine(DonationTimer());
            }
        }

        private bool UpdateDonationTimer()
        {
            SharedManager sharedManager = Singleton<SharedManager>.Instance;
            // Seconds left until Character.DonationEndDate, by the shared clock. The value is zero
            // or negative once the donation has ended.
            double remaining = (Character.DonationEndDate - sharedManager.CurrentTime()).TotalSeconds;
            // Partial seconds round up, so 59.2 seconds left shows as 60. When nothing is left,
            // the label is emptied and hidden, and false is returned.
            donationTimerText.text = remaining > 0 ? sharedManager.ConvertTimeToString((int)Math.Ceiling(remaining), TimeFormat.NoSuffix) : string.Empty;
            donationTimerText.gameObject.SetActive(remaining > 0);
            return remaining > 0;
        }

        private IEnumerator DonationTimer()
        {
            // Waits before each update, because StartDonationTimer already did the first one. The
            // loop ends on the first update that finds no time left.
            do
            {
                yield return new WaitForSeconds(1f);
            }
            while (UpdateDonationTimer());
            donationTimer = null;
        }

        public void SetCharacterPartBorderColor(CharacterPartBorderColor color)
        {
            // Green maps to green and Red to red. Every other value maps to yellow.
            borderColor = color == CharacterPartBorderColor.Green ? Color.green : color == CharacterPartBorderColor.Red ? Color.red : Color.yellow;
        }

        public void SetGroundCircleColor(Color color)
        {
            groundCircleColor = color;
        }

        /// <summary>
        /// Pushes the staged colors onto the border and onto each direct child of the ground
        /// circle, not onto the circle's own Image. Every such child must carry an Image component.
        /// </summary>
        public void ApplyGroupColor()
        {
            border.GetComponent<Image>().color = borderColor;
            foreach (Transform circlePart in groundCircle.transform)
            {
                circlePart.GetComponent<Image>().color = groundCircleColor;
            }
        }

        public void AdventureRestartActionTimer()
        {
            // Stamina is floored at 1, so zero or negative stamina cannot divide by zero or give a
            // negative timer. STA 4 gives 2.5, and STA 0 or below gives 10.
            actionTimer = 10f / (float)Math.Max(1.0, Character.currentStats.STA);
        }

        public void AdventureWaitAction()
        {
            // Reports this character's action as finished to the adventure UI manager.
            TempSingleton<AdventureSceneUIManager>.Instance.CharacterActionDone(this);
        }
    }
}
