/*
 * Keeps the training design list, filled from the server's full listing or from the cached
 * TrainingDesigns.txt copy. Both paths clear the list and then let ReadXML hand the XML to
 * ParseTrainingDesigns. That method appends the parsed designs and records the training design
 * version from SystemManager's settings in PlayerPrefs, queued to the main thread.
 * GetTrainingDesignById scans a snapshot of the list and returns null when no id matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class TrainingManager : SingletonManager<TrainingManager>
    {
        public List<TrainingDesign> trainingDesignList = new List<TrainingDesign>();

        protected TrainingManager()
        {
        }

        public TrainingDesign GetTrainingDesignById(int trainingDesignId)
        {
            // The loop runs over an array copy, so a Clear or AddRange on trainingDesignList
            // during the scan cannot break the enumeration. A duplicate id returns the first
            // match.
            foreach (var trainingDesign in trainingDesignList.ToArray())
            {
                if (trainingDesign.TrainingDesignId == trainingDesignId)
                    return trainingDesign;
            }
            return null;
        }

        public void DownloadTrainingDesigns(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadTrainingDesigns(Configuration.Instance.ServerUrl + "/TrainingService/ListAllTrainingDesigns", del, failAction));
        }

        private IEnumerator DownloadTrainingDesigns(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // On a network error the old designs stay in the list and the cache file is not
            // rewritten.
            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                SaveXml("TrainingDesigns.txt", w.text);

                // The clear is needed because ParseTrainingDesigns appends; without it a second
                // download would double every design.
                trainingDesignList.Clear();
                ReadXML(url, del, w.text, "TrainingDesigns", ParseTrainingDesigns, failAction);
            }
        }

        private void ParseTrainingDesigns(string xml)
        {
            trainingDesignList.AddRange(PSObject.DeserializeList<TrainingDesign>(xml, "TrainingDesign"));

            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("TrainingDesignVersion", (float)SystemManager.Instance.settings.TrainingDesignVersion);
            });
        }

        public void LoadTrainingDesigns(SimpleManager.DownloadDelegate del)
        {
            // The same clear-then-append rule applies when replaying the cached
            // TrainingDesigns.txt text.
            trainingDesignList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/TrainingService/ListAllTrainingDesigns", del, LoadXML("TrainingDesigns.txt"), "TrainingDesigns", ParseTrainingDesigns);
        }
    }
}
