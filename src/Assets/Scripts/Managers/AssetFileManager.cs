/*
 * Downloads asset files by id from the file service and writes them under
 * DeviceStoragePath/AssetFiles, with a cap on how many requests run at once. One coroutine refills
 * free slots from a queue, waits a frame, then saves every finished request. Each file is reported
 * through the delegate with progress 0 on failure or 100 on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PixelStarships
{
    public class AssetFileManager : SingletonManager<AssetFileManager>
    {
        public delegate void DownloadAssetsDelegate(string filename, int fileProgress, string message, bool success, Action failAction = null);

        protected AssetFileManager()
        {
        }

        public DateTime GetLastModifiedDateOfFile(string path)
        {
            // A missing file yields DateTime.MinValue, so any real timestamp compares as newer.
            return System.IO.File.Exists(path) ? System.IO.File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }

        public void downloadAssets(Stack fileStack, AssetFileManager.DownloadAssetsDelegate del, int simultaneousDownloads = 10)
        {
            // Stack.ToArray lists items in pop order, so the queue starts with the top of the
            // stack. The limit is raised to at least 1; with 0, no request would ever start and
            // the loop would never end.
            StartCoroutine(DownloadAssets(new Queue<object>(fileStack.ToArray()), del, Math.Max(1, simultaneousDownloads)));
        }

        private IEnumerator DownloadAssets(Queue<object> pending, AssetFileManager.DownloadAssetsDelegate del, int simultaneousDownloads)
        {
            var active = new List<KeyValuePair<File, WWW>>();

            while (pending.Count > 0 || active.Count > 0)
            {
                while (pending.Count > 0 && active.Count < simultaneousDownloads)
                {
                    // Items must be File objects, or the cast throws.
                    var file = (File)pending.Dequeue();
                    active.Add(new KeyValuePair<File, WWW>(file, new WWW(Configuration.Instance.ServerUrl + "/FileService/DownloadFile?fileId=" + file.Id)));
                }

                yield return null;

                // A copy is iterated so finished downloads can be removed inside the loop.
                foreach (var download in active.ToArray())
                {
                    if (download.Value.isDone)
                    {
                        active.Remove(download);
                        SaveAsset(download.Key, download.Value, del);
                    }
                }
            }
        }

        private void SaveAsset(File file, WWW w, AssetFileManager.DownloadAssetsDelegate del)
        {
            if (!string.IsNullOrEmpty(w.error))
            {
                del(file.AwsFilename, 0, file.AwsFilename + " (" + w.error + ")", false);
                return;
            }

            string path = Configuration.Instance.DeviceStoragePath + "/AssetFiles/" + file.AwsFilename;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllBytes(path, w.bytes);
            }
            catch (Exception e)
            {
                del(file.AwsFilename, 0, file.AwsFilename + " (" + e.Message + ")", false);
                return;
            }
            del(file.AwsFilename, 100, "Success", true);
        }
    }
}
