/*
 * Runs a scratch-card screen. On start, every scratch box gets a different random item design icon
 * and its drop chance. If the static lotteryItem holds a prize, three distinct random boxes are
 * then overwritten with that prize and kept as requiredScratches. A coroutine polls until the
 * boxes that matter are revealed, then turns the single button into "Return" and shines the prize
 * boxes. The button either auto-scratches what is left or, once done, loads MainScene additively
 * behind a fade and hands the load to SharedManager.ChangeScene.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    /// <summary>
    /// SceneController for LotteryScene
    /// </summary>
    public class LotterySceneController : TempSingleton<LotterySceneController>
    {
        /// <summary>
        /// Static, so it must be set before this scene starts. When null, no box holds a prize and
        /// every box must be scratched to finish.
        /// </summary>
        public static Item lotteryItem;
        public GameObject eventSystem;
        public GameObject lotteryPanel;
        public GameObject[] scratchBoxes;
        public Button returnButton;
        public Text returnButtonText;
        public GameObject[] requiredScratches;
        private SpriteManager spriteManager;

        private void Awake()
        {
            spriteManager = SingletonManager<SpriteManager>.Instance;
            returnButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Scratch All");
        }

        private void Start()
        {
            CreateScratchBoxes();
            StartCoroutine(CheckSceneActive());
        }

        public void CreateScratchBoxes()
        {
            var usedItemDesigns = new System.Collections.Generic.List<ItemDesign>();

            var itemDesigns = SingletonManager<ItemManager>.Instance.itemDesignList.ToArray();
            var specialItem = lotteryItem?.ItemDesign;

            // fill boxes with random item icon
            foreach (var box in scratchBoxes)
            {
                // Random.Range with int arguments excludes the maximum, so the index runs from 0
                // to Count-1.
                var itemDesign = itemDesigns[Random.Range(0, itemDesigns.Count())];
                // Redraws until the design is neither the prize nor already used. This needs more
                // distinct designs than boxes, or the loop never ends.
                while (itemDesign == specialItem || usedItemDesigns.Contains(itemDesign))
                {
                    itemDesign = itemDesigns[Random.Range(0, itemDesigns.Count())];
                }

                usedItemDesigns.Add(itemDesign);
                
                Singleton<SharedManager>.Instance.SetImageWithUnitySprite(box.GetComponent<ScratchBoxGenerator>().itemIcon.GetComponent<Image>(), itemDesign.ImageSprite, false, Image.Type.Simple, false);
                // The shown value is at least 1, so a DropChance of 0 displays as 1.
                box.GetComponent<ScratchBoxGenerator>().itemText.text = Mathf.Max(1, itemDesign.DropChance).ToString();
            }

            // fill three boxes with the looted item icon
            if (specialItem != null)
            {
                // Replaces any inspector-assigned array. Needs at least three scratch boxes, since
                // the redraw loop below keeps going until it finds an unpicked box.
                requiredScratches = new GameObject[3];
                for (var i = 0 ; i < 3; i++)
                {
                    var box = scratchBoxes[Random.Range(0, scratchBoxes.Length)];
                    // The new array starts full of nulls, so only boxes picked in earlier passes
                    // match here.
                    while (requiredScratches.Contains(box))
                    {
                        box = scratchBoxes[Random.Range(0, scratchBoxes.Length)];
                    }

                    Singleton<SharedManager>.Instance.SetImageWithUnitySprite(box.GetComponent<ScratchBoxGenerator>().itemIcon.GetComponent<Image>(), specialItem.ImageSprite, false, Image.Type.Simple, false);
                    box.GetComponent<ScratchBoxGenerator>().itemText.text = Mathf.Max(1, specialItem.DropChance).ToString();

                    requiredScratches[i] = box;
                }
            }

            // Starts only after all icons are set, so polling never sees a half-filled card.
            StartCoroutine(CheckScratched());
        }

        public IEnumerator CheckSceneActive()
        {
            // Polls once per frame until this scene is the active one. Only then are input and the
            // fade-in enabled.
            while (SceneManager.GetActiveScene().name != "LotteryScene")
            {
                yield return null;
            }

            eventSystem.SetActive(true);
            Singleton<SharedManager>.Instance.FadePanel(lotteryPanel, 1f, 0.5f, true, 0f, true);
        }

        public void ScratchAndReturn()
        {
            if (IsAllScratched() == false)
            {
                // The button stays disabled until CheckScratched sees the card finished and turns
                // it back on as "Return".
                returnButton.interactable = false;
                ScratchAll();
            }
            else
            {
				ReturnToMainScene();
            }
        }

        public void ScratchAll()
        {
            foreach (var box in scratchBoxes)
            {
                if(box.GetComponent<ScratchBoxGenerator>().revealed == false) box.GetComponent<ScratchBoxGenerator>().AutoScratch();
            }
        }

        public IEnumerator CheckScratched()
        {
            while (IsAllScratched() == false)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Extra half-second pause after the last reveal before the button changes.
            yield return new WaitForSeconds(0.5f);
            returnButtonText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Return");
            returnButton.interactable = true;
            if (lotteryItem != null)
            {
                foreach (var scratch in requiredScratches)
                {
                    scratch.GetComponent<ScratchBoxGenerator>().AnimateShineEffect();
                }
            }
        }

        public bool IsAllScratched()
        {
            // With a prize, only the three prize boxes decide completion. Otherwise every box must
            // be revealed.
            if(requiredScratches != null && requiredScratches.Length > 0)
            {
                foreach (var requiredScratched in requiredScratches)
                {
                    if (requiredScratched.GetComponent<ScratchBoxGenerator>().revealed == false)
                        return false;
                }
            }
            else
            {
                foreach (var box in scratchBoxes)
                {
                    if (box.GetComponent<ScratchBoxGenerator>().revealed == false)
                        return false;
                }
            }
            return true;
        }

        public void ReturnToMainScene()
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav", default(Vector3));
            GoToScene("MainScene");
        }

        /// <summary>Go to the specified Scene.</summary>
        public void GoToScene(string scene)
        {
            StartCoroutine(GoToSceneCoroutine(scene));
        }

        /// <summary>Go to the specified Scene, with a regular coroutine.</summary>
        public IEnumerator GoToSceneCoroutine(string scene)
        {
            Configuration.sceneTransitioning = true;
            global::EasyTTSUtil.StopSpeech();
            // Additive loading keeps this scene alive while its panel fades out over 0.5 s. After
            // a further 1 s wait, ChangeScene receives the pending operation.
            AsyncOperation operation = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            Singleton<SharedManager>.Instance.FadePanel(lotteryPanel, 0f, 0.5f, false, 0f, false);

            yield return new WaitForSeconds(1f);
            Singleton<SharedManager>.Instance.ChangeScene(scene, operation);
        }
    }
}
