/*
 * Keeps the list of available space backgrounds and turns the chosen one into sprites for the
 * scene's background image and its far, medium and close object layers. The backgrounds come from
 * a WWW download that also saves the XML with SaveXml, or from that saved file through
 * LoadBackgrounds. ParseBackgrounds pushes them in reverse so the stack lists them in server
 * order. PopulateSprites reads currentBackground, so it has to be called after that field is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class SceneViewManager : SingletonManager<SceneViewManager>
    {
        /// <summary>
        /// ToArray on this stack returns top-first, which matches server order because of the
        /// reversed pushes.
        /// </summary>
        public Stack backgroundStack = new Stack();
        public Background currentBackground;
        public Sprite backgroundSprite;
        public List<Sprite> farObjectSprites = new List<Sprite>();
        public List<Sprite> mediumObjectSprites = new List<Sprite>();
        public List<Sprite> closeObjectSprites = new List<Sprite>();

        protected SceneViewManager()
        {
        }

        /// <summary>
        /// Each call starts from empty layer lists, so calling it again replaces the sprites rather
        /// than adding to them. Entries keep the order of the background's sprite id lists.
        /// </summary>
        public void PopulateSprites()
        {
            var spriteManager = SpriteManager.Instance;
            backgroundSprite = currentBackground == null ? null : spriteManager.GetSpriteById(currentBackground.BackgroundSpriteId);
            farObjectSprites.Clear();
            mediumObjectSprites.Clear();
            closeObjectSprites.Clear();
            // With no current background, backgroundSprite is null and all three layers stay
            // empty.
            if (currentBackground == null)
                return;
            foreach (int spriteId in currentBackground._farObjectSpriteIDs)
                farObjectSprites.Add(spriteManager.GetSpriteById(spriteId));
            foreach (int spriteId in currentBackground._mediumObjectSpriteIDs)
                mediumObjectSprites.Add(spriteManager.GetSpriteById(spriteId));
            foreach (int spriteId in currentBackground._closeObjectSpriteIDs)
                closeObjectSprites.Add(spriteManager.GetSpriteById(spriteId));
        }

        public void DownloadBackgrounds(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadBackgrounds(Configuration.Instance.ServerUrl + "/BackgroundService/ListBackgrounds", del, failAction));
        }

        private IEnumerator DownloadBackgrounds(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("Backgrounds.txt", w.text);

                // Cleared before parsing because ParseBackgrounds pushes onto the existing stack.
                backgroundStack.Clear();
                ReadXML(url, del, w.text, "Backgrounds", ParseBackgrounds, failAction);
            }
        }

        private void ParseBackgrounds(string xml)
        {
            var list = PSObject.DeserializeList<Background>(xml, "Background");
            for (int i = list.Count - 1; i >= 0; i--)
            {
                backgroundStack.Push(list[i]);
            }

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("BackgroundVersion", (float)SystemManager.Instance.settings.BackgroundVersion);
            });
        }

        public void LoadBackgrounds(SimpleManager.DownloadDelegate del)
        {
            backgroundStack.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/BackgroundService/ListBackgrounds", del, LoadXML("Backgrounds.txt"), "Backgrounds", ParseBackgrounds);
        }
    }
}
