/*
 * Keeps the game's sprite definitions in spriteList, filled either from the server's sprite
 * listing or from the cached Sprites.txt copy. DownloadSprites fetches the listing, saves the raw
 * text to that cache and passes it to ReadXML. LoadSprites sends the cached text through the same
 * ReadXML and ParseSprites path, and Awake calls it in every scene except the one named
 * LoadingScene. ParseSprites swaps in a whole new list and records the sprite version in
 * PlayerPrefs, and both lookups scan the list in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class SpriteManager : SingletonManager<SpriteManager>
    {
        public List<Sprite> spriteList = new List<Sprite>();

        void Awake()
        {
            // Outside LoadingScene the cached copy is parsed at once with no callback (a null
            // del). In LoadingScene nothing is loaded here, so the list stays empty until
            // DownloadSprites or LoadSprites runs.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "LoadingScene")
            {
                LoadSprites(null);
            }
        }

        /// <summary>
        /// Linear scan: a duplicate id returns the first match, and an unknown id returns null.
        /// GetSpriteByKey below works the same way on SpriteKey.
        /// </summary>
        public Sprite GetSpriteById(int spriteId)
        {
            foreach (var sprite in spriteList)
            {
                if (sprite.SpriteId == spriteId)
                    return sprite;
            }

            return null;
        }

        public Sprite GetSpriteByKey(string spriteKey)
        {
            foreach (var sprite in spriteList)
            {
                if (sprite.SpriteKey == spriteKey)
                    return sprite;
            }

            return null;
        }

        public void DownloadSprites(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadSprites(Configuration.Instance.ServerUrl + "/FileService/ListSprites", del, failAction));
        }

        private IEnumerator DownloadSprites(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // On a network error del gets success false with the caller's failAction, and neither
            // the cache nor spriteList is touched.
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.Log("Error .. " + w.error);
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // The raw response is written to Sprites.txt before ReadXML parses it, so
                // LoadSprites can later replay this same text.
                SaveXml("Sprites.txt", w.text);
                ReadXML(url, del, w.text, "Sprites", ParseSprites, failAction);
            }
        }

        private void ParseSprites(string xml)
        {
            var sprites = PSObject.DeserializeList<Sprite>(xml, "Sprite");
            foreach (var sprite in sprites)
            {
                // Each definition gets a new UnityEngine.Sprite whose only property set here is
                // its name, taken from SpriteKey.
                sprite.unitySprite = new UnityEngine.Sprite { name = sprite.SpriteKey };
            }
            // The list reference is replaced rather than cleared and refilled, so any caller still
            // holding the old list keeps the old data.
            spriteList = sprites;

            // The version write is queued to the main thread, so the PlayerPrefs call is not made
            // from wherever ReadXML runs this callback. It records SystemManager's current
            // settings, so those should be downloaded first.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("SpriteVersion", (float)SystemManager.Instance.settings.SpriteVersion);
            });
        }

        public void LoadSprites(SimpleManager.DownloadDelegate del)
        {
            ReadXML(Configuration.Instance.ServerUrl + "/FileService/ListSprites", del, LoadXML("Sprites.txt"), "Sprites", ParseSprites);
        }
    }
}
