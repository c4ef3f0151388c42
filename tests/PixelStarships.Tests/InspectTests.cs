/*
 * Drives two scenes end to end against the game server: inspecting another player's ship, and the
 * scratch-card lottery. Before switching scene, each test starts the game and sets a static
 * hand-off field, InspectSceneController.inspectedUserId or LotterySceneController.lotteryItem. It
 * then polls with RunUntil until the scene's controller exists and its first panel is up.
 * Assertions read UI objects straight off the controllers and compare the server's credits with
 * the client's. The lottery helpers compare boxes and item designs by a sprite-name-plus-text
 * label, so two match when their labels are equal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class InspectTests : GameTest
    {
        public InspectTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Both read TempSingleton instances. The tests compare these with null to tell whether a
        /// scene's controller exists yet, or is gone after leaving the scene.
        /// </summary>
        static InspectSceneUIManager Inspect => TempSingleton<InspectSceneUIManager>.Instance;
        static LotterySceneController Lottery => TempSingleton<LotterySceneController>.Instance;

        /// <summary>
        /// The starbux balance is set before the scene switch because the scan button's state
        /// depends on it. inspectedUserId must be set before GoToScene. Returns once the target
        /// info panel is active.
        /// </summary>
        void EnterInspectScene(int userId, int credits)
        {
            StartToMainScene();
            SetStarbux(credits);
            InspectSceneController.inspectedUserId = userId;
            UI.GoToScene("InspectScene");
            RunUntil(() => Inspect != null && Inspect.targetInfoPanel.activeSelf);
        }

        void EnterLotteryScene(int? wonItemDesignId)
        {
            // A null design id leaves lotteryItem null, which is the nothing-won case. Otherwise a
            // single item of that design is passed to the scene.
            LotterySceneController.lotteryItem = wonItemDesignId == null ? null : new Item { ItemDesignId = wonItemDesignId.Value, Quantity = 1 };
            // Starting only when needed lets a second lottery run in the same test reuse the
            // session it returned to.
            if (Scene != "MainScene")
            {
                StartToMainScene();
            }
            UI.GoToScene("LotteryScene");
            // The card counts as ready only once the lottery panel's CanvasGroup alpha is exactly
            // 1.
            RunUntil(() => Lottery != null && Lottery.lotteryPanel.GetComponent<CanvasGroup>().alpha == 1f);
        }

        /// <summary>
        /// Labels a box by its icon sprite name and item text. The design overload below builds the
        /// same form, so the two compare as strings.
        /// </summary>
        static string Shown(GameObject box)
        {
            ScratchBoxGenerator generator = box.GetComponent<ScratchBoxGenerator>();
            return generator.itemIcon.GetComponent<Image>().sprite.name + " " + generator.itemText.text;
        }

        /// <summary>
        /// DropChance is clamped to at least 1, so a design with DropChance 0 yields "SpriteKey 1".
        /// </summary>
        static string Shown(ItemDesign design) => design.ImageSprite.SpriteKey + " " + Mathf.Max(1, design.DropChance);

        /// <summary>
        /// One begin-drag at the box centre is followed by nine drags on a 3x3 grid 30 units apart
        /// around it. For i = 0 the offset is (-30, -30), for i = 4 it is (0, 0), and for i = 8 it
        /// is (30, 30).
        /// </summary>
        static void Scratch(GameObject box)
        {
            EventTrigger trigger = box.GetComponent<EventTrigger>();
            trigger.OnBeginDrag(new PointerEventData { position = box.transform.position });
            for (int i = 0; i < 9; i++)
            {
                trigger.OnDrag(new PointerEventData { position = box.transform.position + new Vector3((i % 3 - 1) * 30f, (i / 3 - 1) * 30f, 0f) });
            }
        }

        /// <summary>
        /// Builds the labels of every design except excluded, then removes each box's label in
        /// turn. Remove returns false for a label that is absent or already used up, so a box
        /// showing an unknown design, or a design shared by two boxes, fails with its label as the
        /// message. With excluded null, every design is kept.
        /// </summary>
        static void AssertDistinctDesignsShown(IEnumerable<GameObject> boxes, ItemDesign excluded)
        {
            List<string> left = SingletonManager<ItemManager>.Instance.itemDesignList.Where(d => d != excluded).Select(Shown).ToList();
            foreach (GameObject box in boxes)
            {
                Assert.True(left.Remove(Shown(box)), Shown(box));
            }
        }

        [Fact]
        public void InspectingAPlayerDownloadsMissingFilesThenShowsTheirShipFromOutside()
        {
            StartToMainScene();
            string shipFile = SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles/sprites/ship_2.png";
            System.IO.File.Delete(shipFile);
            InspectSceneController.inspectedUserId = 101;
            UI.GoToScene("InspectScene");
            // Waiting for the loading panel first proves the deleted sprite sent the scene through
            // loading before the info panel appeared.
            RunUntil(() => Inspect != null && Inspect.loadingPanel.activeSelf);
            RunUntil(() => Inspect.targetInfoPanel.activeSelf);

            Assert.Equal("100%", Inspect.loadingText.text);
            Assert.False(Inspect.loadingPanel.activeSelf);
            Assert.True(System.IO.File.Exists(shipFile));
            Assert.Equal("Nova Prime", Inspect.targetNameText.text);
            Assert.Equal("1500", Inspect.targetTrophyText.text);
            Assert.Equal("Star Fleet", Inspect.targetAllianceText.GetComponent<Text>().text);
            Assert.Equal("alliance_Badge", Inspect.targetAllianceIcon.GetComponent<Image>().sprite.name);
            Assert.Equal("Scan 2", Inspect.scanButtonText.text);
            Assert.True(Inspect.scanButton.GetComponent<Button>().interactable);
            Assert.Equal(Color.white, Inspect.scanButtonText.color);
            Assert.True(Inspect.backButton.GetComponent<Button>().interactable);
            ShipEntity target = Inspect.gameManager.targetShipEntity;
            Assert.Equal(11, target.roomEntities.Count);
            Assert.Equal(new[] { "Lia", "Nova", "Rex" }, target.characterEntities.Select(c => c.Character.CharacterName).OrderBy(n => n));
            Assert.Equal(0f, target.shipInterior.GetComponent<CanvasGroup>().alpha);
            CharacterEntity crew = target.characterEntities[0];
            crew.container.GetComponent<EventTrigger>().OnPointerEnter(new PointerEventData());
            Assert.Same(crew.gameObject, Inspect.enteredCrew);
            crew.container.GetComponent<EventTrigger>().OnPointerExit(new PointerEventData());
            Assert.Null(Inspect.enteredCrew);
        }

        [Fact]
        public void AFailedFileDownloadStillEndsTheLoadingAndLetsThePlayerGoBack()
        {
            StartToMainScene();
            System.IO.File.Delete(SingletonManager<Configuration>.Instance.DeviceStoragePath + "/AssetFiles/sprites/ship_2.png");
            // Sets the Id of the server's file row 3 to 0. The test expects the download to fail
            // and the loading to end anyway.
            SetOnServer("Files", "Id", 3, "Id", 0);
            InspectSceneController.inspectedUserId = 101;
            UI.GoToScene("InspectScene");
            RunUntil(() => Inspect != null && Inspect.loadingPanel.activeSelf);
            RunUntil(() => !Inspect.loadingPanel.activeSelf, 600);

            Assert.True(Inspect.targetInfoPanel.activeSelf);
            Click(Inspect.backButton);
            RunUntil(() => Scene == "MainScene" && Inspect == null);
        }

        [Fact]
        public void ScanningSpendsTwoStarbuxAndRevealsTheInterior()
        {
            // Exactly 2 starbux pays for one scan, leaving the 0 that the wait below checks on the
            // server.
            EnterInspectScene(101, 2);

            Click(Inspect.scanButton);

            ShipEntity target = Inspect.gameManager.targetShipEntity;
            // The interior shows, and the button locks and turns red, before the server confirms.
            // The wait then needs both the server balance at 0 and the scan effect hidden before
            // the exterior's alpha is read.
            Assert.Equal(1f, target.shipInterior.GetComponent<CanvasGroup>().alpha);
            Assert.True(Inspect.scanEffect.activeSelf);
            Assert.False(Inspect.scanButton.GetComponent<Button>().interactable);
            Assert.Equal(Color.red, Inspect.scanButtonText.color);
            RunUntil(() => ServerCredits == 0 && !Inspect.scanEffect.activeSelf);
            Assert.Equal(0, Player.Credits);
            Assert.Equal(0f, target.shipExterior.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void BackReturnsToTheMainSceneWithoutTheWarpAnimation()
        {
            EnterInspectScene(102, 10);
            // Cleared first, so that the later true proves Back set it.
            MainSceneController.noWarpAnimation = false;

            Click(Inspect.backButton);
            RunUntil(() => Scene == "MainScene" && Inspect == null);

            Assert.True(MainSceneController.noWarpAnimation);
            Assert.NotNull(PlayerShip);
        }

        [Fact]
        public void WithoutTwoStarbuxTheScanButtonStaysDisabledAndAPlayerWithoutAllianceShowsNone()
        {
            EnterInspectScene(103, 1);

            Assert.Equal("Void Runner", Inspect.targetNameText.text);
            Assert.False(Inspect.targetAllianceText.activeSelf);
            Assert.False(Inspect.scanButton.GetComponent<Button>().interactable);
            Assert.Equal(Color.red, Inspect.scanButtonText.color);
            // With 1 starbux, below the price of 2, the button stays disabled and nothing is
            // charged.
            Assert.Equal(1, ServerCredits);
        }

        [Fact]
        public void TheScratchCardRevealsBoxesThenTheWonItemShinesAndReturnGoesBack()
        {
            EnterLotteryScene(10);
            GameObject[] boxes = Lottery.scratchBoxes;
            Assert.Equal(9, boxes.Length);
            Assert.True(Lottery.eventSystem.activeSelf);
            Assert.Equal("Scratch All", Lottery.returnButtonText.text);

            Scratch(boxes[0]);
            Assert.True(boxes[0].GetComponent<ScratchBoxGenerator>().revealed);
            Assert.False(boxes[1].GetComponent<ScratchBoxGenerator>().revealed);

            // While the button reads Scratch All, invoking it reveals all nine boxes. Once it
            // reads Return, invoking it again leaves the scene.
            Lottery.returnButton.onClick.Invoke();
            Assert.All(boxes, b => Assert.True(b.GetComponent<ScratchBoxGenerator>().revealed));
            RunUntil(() => Lottery.returnButtonText.text == "Return" && Lottery.returnButton.interactable);
            Assert.Equal(3, boxes.Count(b => b.transform.Find("Shine").gameObject.activeSelf));
            Assert.All(Lottery.requiredScratches, b => Assert.True(b.transform.Find("Shine").gameObject.activeSelf));

            Lottery.returnButton.onClick.Invoke();
            RunUntil(() => Scene == "MainScene" && Lottery == null);
        }

        [Fact]
        public void BoxesShowDistinctDesignsAndOnlyTheWonItemsBoxesOrElseAllMustBeScratched()
        {
            EnterLotteryScene(10);
            ItemDesign won = SingletonManager<ItemManager>.Instance.GetItemDesignByID(10);
            // The boxes whose label matches the won design must number 3 and be exactly the
            // required scratches. Both sides are sorted by name because the two arrays need not
            // share an order.
            GameObject[] wonBoxes = Lottery.scratchBoxes.Where(b => Shown(b) == Shown(won)).ToArray();
            Assert.Equal(3, wonBoxes.Length);
            Assert.Equal(wonBoxes.OrderBy(b => b.name), Lottery.requiredScratches.OrderBy(b => b.name));
            AssertDistinctDesignsShown(Lottery.scratchBoxes.Except(wonBoxes), won);
            foreach (GameObject box in wonBoxes)
            {
                Scratch(box);
            }
            RunUntil(() => Lottery.returnButtonText.text == "Return");
            // Scratching only the three won boxes turns the button into Return, so 9 - 3 = 6 boxes
            // stay covered.
            Assert.Equal(6, Lottery.scratchBoxes.Count(b => !b.GetComponent<ScratchBoxGenerator>().revealed));
            Lottery.returnButton.onClick.Invoke();
            RunUntil(() => Scene == "MainScene" && Lottery == null);

            EnterLotteryScene(null);
            AssertDistinctDesignsShown(Lottery.scratchBoxes, null);
            foreach (GameObject box in Lottery.scratchBoxes.Skip(1))
            {
                Scratch(box);
            }
            // With no won item every box is required. A predicate that is never true runs the loop
            // to its limit, and the button must still read Scratch All while one box is left.
            StandIn.RunUntil(() => false, 60);
            Assert.Equal("Scratch All", Lottery.returnButtonText.text);
            Scratch(Lottery.scratchBoxes[0]);
            RunUntil(() => Lottery.returnButtonText.text == "Return");
            // After the last scratch the button reads Return and no box shines, since nothing was
            // won.
            Assert.All(Lottery.scratchBoxes, b => Assert.False(b.transform.Find("Shine").gameObject.activeSelf));
        }
    }
}
