/*
 * Serves as a base for managers that cache server XML on disk and parse it off the main thread.
 * Cached files sit in a per-server folder under device storage. ReadXML checks the text for a
 * server errorMessage attribute, finds the named root element and passes its XML to a parse
 * callback on a pool thread. The outcome is reported through a DownloadDelegate that SharedManager
 * runs back on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

namespace PixelStarships
{
    public class SimpleManager : MonoBehaviour
    {
        public delegate void DownloadDelegate(string url, string message, bool success, Action failAction = null);

        public delegate void DownloadListDelegate<T>(List<T> list, string url, string message, bool success, Action failAction = null);

        public delegate void DownloadStackDelegate(Stack stack, string url, string message, bool success, Action failAction = null);

        public delegate void GenericDelegate();

        private static string DataPath(string fileName)
        {
            // With ServerName "Local" and file "a.xml", this gives <storage>/Data/Local/a.xml, so
            // each server keeps its own cache.
            return Configuration.Instance.DeviceStoragePath + "/Data/" + Configuration.Instance.ServerName + "/" + fileName;
        }

        protected void SaveXml(string fileName, string xml)
        {
            string path = DataPath(fileName);
            // Creates any missing folders; an existing file is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, xml);
        }

        protected string LoadXML(string fileName)
        {
            string path = DataPath(fileName);
            // Returns null when nothing is cached, so the caller can tell a missing file from an
            // empty one.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
        }

        // What went wrong with an answer: no connection, or the server's errorMessage; null when it succeeded.
        public static string ErrorOf(WWW w)
        {
            // A transport error takes precedence over the body text and yields a localized
            // message.
            if (!string.IsNullOrEmpty(w.error))
                return LocalizationManager.Instance.GetLocalizedText("Connection Failure.");
            // Takes the first errorMessage attribute anywhere in the body and decodes HTML
            // entities such as &quot;.
            Match error = Regex.Match(w.text, "errorMessage=\"([^\"]*)\"");
            if (error.Success)
                return WebUtility.HtmlDecode(error.Groups[1].Value);
            return null;
        }

        /// <summary>
        /// The parse outcome reaches the caller only through del, on a later frame, and never as a
        /// return value.
        /// </summary>
        protected void ReadXML(string url, SimpleManager.DownloadDelegate del, string xml, string rootElementName, Action<string> parseAction, Action failAction = null)
        {
            SharedManager sharedManager = Singleton<SharedManager>.Instance;
            // Everything below runs on a pool thread, so parseAction must not touch Unity objects.
            sharedManager.RunActionAsync("ReadXML " + rootElementName, () =>
            {
                bool success = false;
                string message;
                try
                {
                    // Null xml is treated as empty, so the regex never sees null.
                    Match error = Regex.Match(xml ?? string.Empty, "errorMessage=\"([^\"]*)\"");
                    XmlElement root = null;
                    if (!error.Success && !string.IsNullOrEmpty(xml))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(xml);
                        // Takes the first element with that tag at any depth. The list indexer
                        // gives null when none exists.
                        root = doc.GetElementsByTagName(rootElementName)[0] as XmlElement;
                    }
                    // There are three outcomes: a server error returns its message, a missing root
                    // returns "No data", and otherwise the data is parsed and "Success" is
                    // returned.
                    if (error.Success)
                    {
                        message = WebUtility.HtmlDecode(error.Groups[1].Value);
                    }
                    else if (root == null)
                    {
                        message = "No data";
                    }
                    else
                    {
                        parseAction(root.OuterXml);
                        message = "Success";
                        success = true;
                    }
                }
                catch (Exception e)
                {
                    // Malformed XML or an exception in parseAction ends with success false and the
                    // exception text as the message.
                    message = e.Message;
                    sharedManager.SendTaskToMainThread(() => Debug.LogException(e));
                }
                // When del is given, it is called on the main thread whatever the outcome, with
                // failAction passed through unchanged.
                if (del != null)
                {
                    sharedManager.SendTaskToMainThread(() => del(url, message, success, failAction));
                }
            });
        }
    }
}
