// Stand-in for the Pusher realtime client, written from its callers (PusherManager): subscribes channels, polls the
// stand-in server's /Push/Events over HTTP and raises the bound events on the main thread, from the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;

namespace PusherClient
{
    public class Channel
    {
        internal readonly Dictionary<string, Action<string>> bindings = new Dictionary<string, Action<string>>();

        /// <summary>
        /// Binding the same event name again replaces the earlier listener here, whereas the Pusher
        /// client's Bind keeps every listener bound to the event.
        /// </summary>
        public void Bind(string eventName, Action<string> listener)
        {
            bindings[eventName] = listener;
        }
    }

    public class Pusher
    {
        internal readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();
        internal readonly string host;
        internal int cursor;
        internal bool grown;

        public Pusher(string host)
        {
            this.host = host;
        }

        // Connects: from now on, events said on a subscribed channel are raised.
        public void Connect()
        {
            // Connect blocks the calling thread here, sleeping 1 ms at a time, until one HTTP
            // request answers; the Pusher client connects over a WebSocket instead.
            WWW w = new WWW(host + "/Push/Events?channels=&after=0");
            while (!w.isDone)
            {
                Thread.Sleep(1);
            }
            Read(w, true);
            GameObject loop = new GameObject("Pusher");
            UnityEngine.Object.DontDestroyOnLoad(loop);
            loop.AddComponent<PusherLoop>().pusher = this;
        }

        public Channel Subscribe(string channelName)
        {
            if (!channels.TryGetValue(channelName, out Channel channel))
            {
                channels[channelName] = channel = new Channel();
                grown = true;
            }
            return channel;
        }

        public void Unsubscribe(string channelName)
        {
            channels.Remove(channelName);
        }

        // A poll sent before a channel was added did not ask for it: the cursor then stops at the last event read.
        internal void Read(WWW w, bool complete)
        {
            if (!string.IsNullOrEmpty(w.error))
            {
                Debug.LogWarning("Pusher: " + w.error);
                return;
            }
            XElement answer = XElement.Parse(w.text);
            cursor = Math.Max(cursor, complete ? (int?)answer.Attribute("LastId") ?? 0 : 0);
            foreach (XElement e in answer.Elements("Event").OrderBy(e => (int)e.Attribute("Id")))
            {
                cursor = Math.Max(cursor, (int)e.Attribute("Id"));
                if (channels.TryGetValue((string)e.Attribute("Channel"), out Channel channel)
                    && channel.bindings.TryGetValue((string)e.Attribute("EventName"), out Action<string> listener))
                {
                    try
                    {
                        listener((string)e.Attribute("Data"));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }
    }

    internal sealed class PusherLoop : MonoBehaviour
    {
        internal Pusher pusher;
        private WWW poll;
        private float next;

        private void Update()
        {
            if (poll != null && poll.isDone)
            {
                pusher.Read(poll, !pusher.grown);
                poll = null;
                next = Time.time + 0.2f;
            }
            if (poll == null && Time.time >= next && pusher.channels.Count > 0)
            {
                pusher.grown = false;
                poll = new WWW(pusher.host + "/Push/Events?channels=" + Uri.EscapeDataString(string.Join(",", pusher.channels.Keys)) + "&after=" + pusher.cursor);
            }
        }
    }
}
