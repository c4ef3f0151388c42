/*
 * Keeps the animation catalogue in animationList. It is filled either from a server download,
 * which also saves the raw XML to Animations.txt, or from that saved file. Both routes clear the
 * list and parse through ParseAnimations, which appends entries and records the current animation
 * version in PlayerPrefs on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AnimationManager : SingletonManager<AnimationManager>
    {
        public List<Animation> animationList = new List<Animation>();

        protected AnimationManager()
        {
        }

        /// <summary>
        /// Does a linear scan over a copy of the list and returns the first match, or null when no
        /// animation has that id.
        /// </summary>
        public Animation GetAnimationByID(int animationId)
        {
            foreach (var animation in animationList.ToArray())
            {
                if (animation.AnimationId == animationId)
                    return animation;
            }
            return null;
        }

        public void DownloadAnimations(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadAnimations(Configuration.Instance.ServerUrl + "/AnimationService/ListAnimations", del, failAction));
        }

        private IEnumerator DownloadAnimations(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("Animations.txt", w.text);

                // Cleared because the parse callback only appends.
                animationList.Clear();
                ReadXML(url, del, w.text, "Animations", ParseAnimations, failAction);
            }
        }

        private void ParseAnimations(string xml)
        {
            animationList.AddRange(PSObject.DeserializeList<Animation>(xml, "Animation"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("AnimationVersion", (float)SystemManager.Instance.settings.AnimationVersion);
            });
        }

        public void LoadAnimations(SimpleManager.DownloadDelegate del)
        {
            animationList.Clear();
            // Reads the text saved by an earlier download; the URL is passed but not fetched.
            ReadXML(Configuration.Instance.ServerUrl + "/AnimationService/ListAnimations", del, LoadXML("Animations.txt"), "Animations", ParseAnimations);
        }
    }
}
