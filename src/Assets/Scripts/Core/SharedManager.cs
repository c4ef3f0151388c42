/*
 * Provides shared helpers on a persistent singleton: time and number formatting, price formulas,
 * sprite assignment, tweens, delayed actions, scene switching and cache cleanup. RunActionAsync
 * runs work on the thread pool. Anything that must touch Unity objects goes through
 * SendTaskToMainThread and runs in Update on a later frame. Fades share the fades map: each new
 * fade on an object takes a fresh id, and an older tween on that object stops once its id no
 * longer matches.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PixelStarships
{
    public class SharedManager : Singleton<SharedManager>
    {
        /// <summary>
        /// Reference canvas size that GetUIPositionX/Y use to turn percentages into canvas units.
        /// </summary>
        private const float CanvasWidth = 1136f;
        private const float CanvasHeight = 640f;

        /// <summary>
        /// PlayerPrefs keys that ClearPlayerPrefVersionNumbers sets to zero.
        /// </summary>
        private static readonly string[] versionKeys =
        {
            "FileVersion", "SpriteVersion", "BackgroundVersion", "ShipDesignVersion", "RoomDesignVersion", "CharacterDesignVersion",
            "ItemDesignVersion", "CraftDesignVersion", "MissileDesignVersion", "LeagueVersion", "AchievementDesignVersion",
            "RoomDesignPurchaseVersion", "RoomDesignSpriteVersion", "MissionDesignVersion", "AnimationVersion",
            "ResearchDesignVersion", "TrainingDesignVersion", "ChallengeDesignVersion", "ServerSettingVersion"
        };

        /// <summary>
        /// A concurrent queue, so worker threads can enqueue while Update dequeues on the main
        /// thread.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadTasks = new ConcurrentQueue<Action>();
        /// <summary>
        /// Maps each object to the id of its newest fade. Tween compares its own id against this
        /// entry.
        /// </summary>
        private readonly Dictionary<GameObject, int> fades = new Dictionary<GameObject, int>();
        /// <summary>
        /// Only ever increases, so the first id is 1. This leaves 0 for tweens that are never
        /// cancelled, as in ScaleToAction.
        /// </summary>
        private int fadeCount;

        private void Update()
        {
            Action task;
            // Drains every queued task, including any added while the loop runs.
            while (mainThreadTasks.TryDequeue(out task))
            {
                try
                {
                    task();
                }
                catch (Exception e)
                {
                    // Logging instead of rethrowing keeps one failing task from blocking the rest
                    // of the queue.
                    Debug.LogException(e);
                }
            }
        }

        public DateTime CurrentTime()
        {
            User user = UserManager.Instance.user;
            // Before a user exists, falls back to device UTC with no server offset.
            return user == null ? DateTime.UtcNow : DateTime.UtcNow + user.serverTimeDiff;
        }

        public string ConvertTimeToChatDateString(int seconds)
        {
            // Integer division truncates. For example, 59 gives "now", 150 gives "2m", 7200 gives
            // "2h" and 90000 gives "1d". Negative input gives "now".
            if (seconds < 60)
                return "now";
            if (seconds < 3600)
                return seconds / 60 + "m";
            if (seconds < 86400)
                return seconds / 3600 + "h";
            return seconds / 86400 + "d";
        }

        public string ConvertTimeToString(int seconds, TimeFormat format)
        {
            // Negative input is clamped to zero.
            TimeSpan t = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (format == TimeFormat.NoSuffix)
                return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
            // Otherwise only the two largest units are shown: 90061 gives "1d 1h", 3725 gives "1h
            // 2m" and 65 gives "1m 5s".
            if (t.Days > 0)
                return t.Days + "d " + t.Hours + "h";
            if (t.Hours > 0)
                return t.Hours + "h " + t.Minutes + "m";
            if (t.Minutes > 0)
                return t.Minutes + "m " + t.Seconds + "s";
            return t.Seconds + "s";
        }

        public string ConvertNumToString(int number)
        {
            // Always uses comma grouping: 1234567 gives "1,234,567".
            return number.ToString("N0", CultureInfo.InvariantCulture);
        }

        public int GetSpeedUpCostWithConstructionTime(double seconds)
        {
            // Costs one per started five minutes, with a minimum of 1. For example, 301 s gives 2,
            // 1 s gives 1, and zero or less gives 0.
            return seconds <= 0 ? 0 : Math.Max(1, (int)Math.Ceiling(seconds / 300.0));
        }

        public int GetStarbuxRequiredToPurchaseResources(int resourceAmount)
        {
            // Costs one per started hundred resources: 250 gives 3, and zero or less gives 0.
            return resourceAmount <= 0 ? 0 : Math.Max(1, (int)Math.Ceiling(resourceAmount / 100.0));
        }

        public void SetImageWithUnitySprite(Image image, Sprite sprite, bool preserveAspect = false, Image.Type imageType = Image.Type.Simple, bool filled = false)
        {
            // Unwraps the game Sprite into its Unity sprite. A null Sprite clears the image.
            image.sprite = sprite != null ? sprite.unitySprite : null;
            image.preserveAspect = preserveAspect;
            image.type = imageType;
            // fillAmount is reset only when filled is true; otherwise it is left as it was.
            if (filled)
                image.fillAmount = 1f;
        }

        public void SetImageWithUnitySprite(GameObject imageObject, Sprite sprite)
        {
            SetImageWithUnitySprite(imageObject.GetComponent<Image>(), sprite);
        }

        public void SetSpriteKey(GameObject target, string spriteKey, bool preserveAspect = false, Image.Type imageType = Image.Type.Simple, bool filled = false)
        {
            SetImageWithUnitySprite(target.GetComponent<Image>(), SpriteManager.Instance.GetSpriteByKey(spriteKey), preserveAspect, imageType, filled);
        }

        public void SetImageSpriteStates(Button button, Sprite pressedSprite, Sprite disabledSprite)
        {
            // Applies the disabled sprite only while the button is not interactable; otherwise the
            // image is left untouched.
            if (!button.interactable && disabledSprite != null)
                button.GetComponent<Image>().sprite = disabledSprite.unitySprite;
        }

        public float GetUIPositionX(float percent)
        {
            // For example, 50 percent gives 568.
            return percent / 100f * CanvasWidth;
        }

        public float GetUIPositionY(float percent)
        {
            return percent / 100f * CanvasHeight;
        }

        public Vector3 ConvertScreenToCanvasPosition(Vector3 screenPosition, Canvas canvas)
        {
            Vector3 origin = canvas.transform.position;
            // Offsets x and y by the canvas's world position and keeps z unchanged.
            return new Vector3(screenPosition.x - origin.x, screenPosition.y - origin.y, screenPosition.z);
        }

        public void FadePanel(GameObject panel, float alpha, float time = 0.5f, bool activate = true, float delay = 0f, bool deactivateOnZero = false)
        {
            CanvasGroup group = panel.GetComponent<CanvasGroup>();
            // Adds a CanvasGroup on first use, so any panel can be faded.
            if (group == null)
                group = panel.AddComponent<CanvasGroup>();
            // The id is claimed before the coroutine starts, so any older fade on the same panel
            // stops at its next check.
            int id = NextFade(panel);
            // The start alpha is read when the tween begins, after the delay. The fade therefore
            // continues from whatever alpha the panel has at that moment.
            float from = 0f;
            StartCoroutine(Tween(panel, id, delay, time, () =>
            {
                // An inactive panel is shown at alpha 0, so it fades in instead of popping up at
                // full opacity.
                if (activate && alpha > 0f && !panel.activeSelf)
                {
                    group.alpha = 0f;
                    panel.SetActive(true);
                }
                from = group.alpha;
            }, t => group.alpha = from + (alpha - from) * t, () =>
            {
                // Runs only if the tween finished without being replaced. At alpha 0 the panel
                // stops taking input and lets clicks through.
                group.interactable = alpha > 0f;
                group.blocksRaycasts = alpha > 0f;
                if (deactivateOnZero && alpha <= 0f)
                    panel.SetActive(false);
            }));
        }

        public void FadeMaterial(GameObject target, float alpha, float time, bool activate)
        {
            // Activates before fading in. Fading out never deactivates the object.
            if (activate && alpha > 0f)
                target.SetActive(true);
            FadeImage(target, alpha, time);
        }

        public void FadeImage(GameObject target, float alpha, float time)
        {
            // The target must have a Graphic; only its color alpha is changed.
            Graphic graphic = target.GetComponent<Graphic>();
            float from = 0f;
            StartCoroutine(Tween(target, NextFade(target), 0f, time, () => from = graphic.color.a, t =>
            {
                Color color = graphic.color;
                color.a = from + (alpha - from) * t;
                graphic.color = color;
            }, null));
        }

        public void ScaleToAction(Action onComplete, GameObject target, Vector3 scale, float time, string easeType = "linear")
        {
            Vector3 from = Vector3.one;
            // Id 0 keeps this tween out of the fades map, so later fades never cancel it. It stops
            // only if the target is destroyed, and then onComplete never runs.
            StartCoroutine(Tween(target, 0, 0f, time, () => from = target.transform.localScale, t =>
                target.transform.localScale = new Vector3(from.x + (scale.x - from.x) * t, from.y + (scale.y - from.y) * t, from.z + (scale.z - from.z) * t),
                onComplete));
        }

        public void DelayDeactivate(GameObject target, float delay)
        {
            DelayAction(() =>
            {
                // Uses Unity's destroyed-object check, so a target destroyed during the delay is
                // skipped.
                if (target)
                    target.SetActive(false);
            }, delay);
        }

        public void DelayAction(Action action, float delay)
        {
            // The coroutine runs on this object, so it keeps running even if the caller is
            // destroyed.
            StartCoroutine(DelayCoroutine(action, delay));
        }

        public void ChangeScene(string sceneName, AsyncOperation operation)
        {
            // The operation is expected to be held with allowSceneActivation false, as
            // GoToSceneCoroutine does.
            StartCoroutine(ChangeSceneCoroutine(sceneName, operation));
        }

        public void DestroyAllChildObjects(Transform parent)
        {
            // Children are copied to a list first, so the loop walks a fixed set. Destroy takes
            // effect at the end of the frame.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in parent)
                children.Add(child.gameObject);
            foreach (GameObject child in children)
                Destroy(child);
        }

        public void SetEventTrigger(GameObject target, EventTriggerType type, UnityAction<BaseEventData> action)
        {
            EventTrigger trigger = target.GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = target.AddComponent<EventTrigger>();
            // Each call adds a new entry, so calling twice with the same action fires it twice.
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }

        public void SendTaskToMainThread(Action task)
        {
            mainThreadTasks.Enqueue(task);
        }

        public void RunActionAsync(string name, Action action)
        {
            // The action runs on a pool thread and must not use the Unity API. Its exception is
            // logged on the main thread with the name as a prefix.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    SendTaskToMainThread(() => Debug.LogException(new Exception(name + ": " + e.Message, e)));
                }
            });
        }

        public void ClearPlayerPrefVersionNumbers()
        {
            // Each listed key is set to 0 rather than deleted.
            foreach (string key in versionKeys)
                PlayerPrefs.SetFloat(key, 0f);
        }

        public void DeleteTempFiles()
        {
            // This is the per-server folder where SimpleManager caches XML. It is removed
            // recursively with everything inside.
            string path = Configuration.Instance.DeviceStoragePath + "/Data/" + Configuration.Instance.ServerName;
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        private int NextFade(GameObject target)
        {
            // For example, two fades on one panel get ids 5 and 6. The first tween then sees 6,
            // not 5, and stops.
            fades[target] = ++fadeCount;
            return fadeCount;
        }

        private IEnumerator Tween(GameObject target, int fadeId, float delay, float time, Action begin, Action<float> step, Action end)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            // A tween stays current while its target is alive and, when it has a fade id, while
            // that id is still the newest for the target.
            Func<bool> current = () => target && (fadeId == 0 || fades.TryGetValue(target, out int id) && id == fadeId);
            // Checked after the delay, so a fade replaced during the delay never calls begin.
            if (!current())
                yield break;
            begin();
            // A time of zero or less skips the loop and jumps straight to the final value.
            for (float elapsed = 0f; elapsed < time; )
            {
                yield return null;
                if (!current())
                    yield break;
                elapsed += Time.deltaTime;
                // Progress is elapsed over time, capped at 1. For example, 0.2 s into a 0.5 s
                // tween gives 0.4.
                step(Math.Min(1f, elapsed / time));
            }
            // Guarantees the exact end value, whatever the frame timing.
            step(1f);
            if (fadeId != 0)
                fades.Remove(target);
            if (end != null)
                end();
        }

        private IEnumerator DelayCoroutine(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        private IEnumerator ChangeSceneCoroutine(string sceneName, AsyncOperation operation)
        {
            Scene previous = SceneManager.GetActiveScene();
            // Releases the preloaded scene; isDone becomes true only once it has activated.
            operation.allowSceneActivation = true;
            while (!operation.isDone)
                yield return null;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            // The old scene is unloaded only if it is still loaded and is not the scene just
            // activated.
            if (previous.isLoaded && previous.name != sceneName)
                SceneManager.UnloadSceneAsync(previous);
            // Clears the flag set by MainSceneUIManager.GoToSceneCoroutine.
            Configuration.sceneTransitioning = false;
        }
    }
}
