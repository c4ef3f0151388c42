/*
 * A yes/no dialog. UpdateMessage fills the texts, using localized Yes and No labels when none are
 * given, shows the icon if a sprite key is given, stores the callback and shows the panel. A
 * positive countdownTime locks Yes and counts down on its label once a second until it unlocks.
 * Either answer hides the panel, stops the countdown and calls the stored callback once with true
 * or false.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class OptionPanelControoler : MonoBehaviour
    {
        public Text titleText;
        public Text messageText;
        public Text yesText;
        public Text noText;
        public GameObject icon;
        public Button yesButton;
        public Button noButton;
        private Action<bool> resultAction;
        private Coroutine countdown;

        private void Awake()
        {
            if (yesButton != null)
            {
                yesButton.onClick.AddListener(YesButtonClicked);
            }
            if (noButton != null)
            {
                noButton.onClick.AddListener(NoButtonClicked);
            }
        }

        public void UpdateMessage(string title, string message, string yesString, string noString, string spriteKey, float countdownTime, Action<bool> yesAction)
        {
            LocalizationManager localizationManager = SingletonManager<LocalizationManager>.Instance;
            // The resolved Yes label is kept so the countdown can add numbers to it and restore it
            // afterwards.
            string yes = string.IsNullOrEmpty(yesString) ? localizationManager.GetLocalizedText("Yes") : yesString;
            titleText.text = title;
            messageText.text = message;
            yesText.text = yes;
            noText.text = string.IsNullOrEmpty(noString) ? localizationManager.GetLocalizedText("No") : noString;
            bool hasIcon = !string.IsNullOrEmpty(spriteKey);
            icon.SetActive(hasIcon);
            if (hasIcon)
            {
                Singleton<SharedManager>.Instance.SetSpriteKey(icon, spriteKey, true);
            }
            resultAction = yesAction;
            gameObject.SetActive(true);
            // An earlier countdown is stopped first; otherwise its coroutine could still re-enable
            // Yes early, or overwrite the label, while this dialog is shown.
            StopCountdown();
            // A zero or negative countdown enables Yes at once.
            yesButton.interactable = countdownTime <= 0;
            if (countdownTime > 0)
            {
                // The panel was activated above, which StartCoroutine needs. Partial seconds round
                // up: 2.3 seconds shows "Yes (3)", "Yes (2)", "Yes (1)" and then "Yes".
                countdown = StartCoroutine(Countdown((int)Math.Ceiling(countdownTime), yes));
            }
        }

        private IEnumerator Countdown(int seconds, string yes)
        {
            for (int remaining = seconds; remaining > 0; remaining--)
            {
                yesText.text = yes + " (" + remaining + ")";
                yield return new WaitForSeconds(1f);
            }
            yesText.text = yes;
            yesButton.interactable = true;
            countdown = null;
        }

        private void StopCountdown()
        {
            if (countdown != null)
            {
                StopCoroutine(countdown);
                countdown = null;
            }
        }

        public void YesButtonClicked()
        {
            // Clicks while Yes is locked are ignored, including direct calls, since this method is
            // public.
            if (yesButton.interactable)
            {
                Answer(true);
            }
        }

        public void NoButtonClicked()
        {
            Answer(false);
        }

        private void Answer(bool yes)
        {
            SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
            StopCountdown();
            gameObject.SetActive(false);
            // The callback is cleared before it is invoked. A second answer therefore cannot call
            // it again, and a callback that reopens the dialog keeps the new action it sets.
            Action<bool> action = resultAction;
            resultAction = null;
            if (action != null)
            {
                action(yes);
            }
        }
    }
}
