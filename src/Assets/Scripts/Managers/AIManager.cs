/*
 * Fetches the AI condition-type and action-type catalogues from the server and keeps them in two
 * public lists. Each public Download method starts a coroutine that waits for the request. A
 * transport error goes straight to the caller's delegate with success false. Otherwise the list is
 * emptied and the response text is handed to ReadXML with its root element name and a parse
 * callback that appends the deserialized items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PixelStarships
{
    public class AIManager : SingletonManager<AIManager>
    {
        public List<ConditionType> conditionTypeList = new List<ConditionType>();
        public List<ActionType> actionTypeList = new List<ActionType>();

        protected AIManager()
        {
        }

        public void DownloadConditionTypes(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadConditionTypes(Configuration.Instance.ServerUrl + "/AIService/ListConditionTypes", del, failAction));
        }

        private IEnumerator DownloadConditionTypes(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            // The delegate receives w.url rather than the url argument, and failAction is passed
            // through to it unchanged.
            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Cleared before parsing because ParseConditionTypes only appends; without this a
                // second download would leave duplicate entries.
                conditionTypeList.Clear();
                ReadXML(url, del, w.text, "ConditionTypes", ParseConditionTypes, failAction);
            }
        }

        private void ParseConditionTypes(string xml)
        {
            conditionTypeList.AddRange(PSObject.DeserializeList<ConditionType>(xml, "ConditionType"));
        }

        public void DownloadActionTypes(SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            StartCoroutine(DownloadActionTypes(Configuration.Instance.ServerUrl + "/AIService/ListActionTypes", del, failAction));
        }

        private IEnumerator DownloadActionTypes(string url, SimpleManager.DownloadDelegate del, Action failAction = null)
        {
            WWW w = new WWW(url);

            yield return w;

            if (!string.IsNullOrEmpty(w.error))
            {
                del(w.url, w.error, false, failAction);
            }
            else
            {
                // Cleared for the same reason as the condition types: the parse callback only
                // appends.
                actionTypeList.Clear();
                ReadXML(url, del, w.text, "ActionTypes", ParseActionTypes, failAction);
            }
        }

        private void ParseActionTypes(string xml)
        {
            actionTypeList.AddRange(PSObject.DeserializeList<ActionType>(xml, "ActionType"));
        }
    }
}
