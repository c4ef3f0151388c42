/*
 * Keeps the list of asset files known to the server and picks which of them need fetching. The
 * list comes from a download, saved to Files.txt, or from that saved copy. GetFilesToDownload
 * compares each listed file with its copy under the device's AssetFiles folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class FileManager : SingletonManager<FileManager>
    {
        /// <summary>
        /// Cleared before each download or load, then filled by ParseFiles.
        /// </summary>
        public List<File> fileList = new List<File>();

        protected FileManager()
        {
        }

        /// <summary>
        /// A file is pushed when its id is requested and it either has no local copy or a copy
        /// older than DateUpdated. Requested ids with no listed file are skipped. Files are pushed
        /// in list order, so the last match is popped first.
        /// </summary>
        public Stack GetFilesToDownload(ICollection<int> fileIds)
        {
            Stack files = new Stack();
            foreach (var file in fileList.ToArray())
            {
                string path = Configuration.Instance.DeviceStoragePath + "/AssetFiles/" + file.AwsFilename;
                if (fileIds.Contains(file.Id) && (!System.IO.File.Exists(path) || AssetFileManager.Instance.GetLastModifiedDateOfFile(path) < file.DateUpdated))
                    files.Push(file);
            }
            return files;
        }

        public void DownloadFiles(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadFiles(Configuration.Instance.ServerUrl + "/FileService/ListFiles", del, failAction));
        }

        private IEnumerator DownloadFiles(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Saved before parsing so that LoadFiles can read it later without a download.
                SaveXml("Files.txt", w.text);

                fileList.Clear();
                ReadXML(url, del, w.text, "Files", ParseFiles, failAction);
            }
        }

        private void ParseFiles(string xml)
        {
            fileList.AddRange(PSObject.DeserializeList<File>(xml, "File"));

            // The version is written on the main thread, where Unity's PlayerPrefs must be used.
            Singleton<SharedManager>.Instance.SendTaskToMainThread(() =>
            {
                PlayerPrefs.SetFloat("FileVersion", (float)SystemManager.Instance.settings.FileVersion);
            });
        }

        public void LoadFiles(SimpleManager.DownloadDelegate del)
        {
            fileList.Clear();
            ReadXML(Configuration.Instance.ServerUrl + "/FileService/ListFiles", del, LoadXML("Files.txt"), "Files", ParseFiles);
        }
    }
}
