/*
 * Manages one Pusher connection, created and connected on the first subscribe, and the set of
 * channels currently subscribed. Each subscribed channel binds one event to MessageReceived, which
 * deserializes the payload into a Message and passes it to MessageManager.
 */
using System.Collections.Generic;
using PusherClient;

namespace PixelStarships
{
    public class PusherManager : SingletonManager<PusherManager>
    {
        private readonly HashSet<string> subscribedChannels = new HashSet<string>();
        private Pusher pusher;

        protected PusherManager()
        {
        }

        public void SubscribeToChannel(string channel, string eventName)
        {
            if (pusher == null)
            {
                pusher = new Pusher(Configuration.Instance.ServerUrl);
                pusher.Connect();
            }
            // HashSet.Add returns false for a channel already present, so each channel is
            // subscribed once. A later call with a different eventName for that channel is
            // ignored.
            if (subscribedChannels.Add(channel))
            {
                pusher.Subscribe(channel).Bind(eventName, MessageReceived);
            }
        }

        private void MessageReceived(string data)
        {
            SingletonManager<MessageManager>.Instance.MessageReceived(PSObject.Deserialize<Message>(data));
        }

        public void UnsubscribeFromChannel(string channel)
        {
            // Remove returns false for an unknown channel, so the connection is touched only for
            // channels subscribed here. The set is non-empty only after pusher has been created.
            if (subscribedChannels.Remove(channel))
            {
                pusher.Unsubscribe(channel);
            }
        }

        /// <summary>
        /// The set is cleared after the loop, because changing it during foreach would throw.
        /// MessageManager is told the channels closed even when none were open.
        /// </summary>
        public void UnSubscribeFromAllChannels()
        {
            foreach (string channel in subscribedChannels)
            {
                pusher.Unsubscribe(channel);
            }
            subscribedChannels.Clear();
            SingletonManager<MessageManager>.Instance.ChannelsClosed();
        }
    }
}
