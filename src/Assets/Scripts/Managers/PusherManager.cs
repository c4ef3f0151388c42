using System.Collections.Generic;

namespace PixelStarships
{
    public class PusherManager : SingletonManager<PusherManager>
    {
        private readonly HashSet<string> subscribedChannels = new HashSet<string>();

        protected PusherManager()
        {
        }

        public void SubscribeToChannel(string channel, string eventName)
        {
            subscribedChannels.Add(channel);
        }

        public void UnsubscribeFromChannel(string channel)
        {
            subscribedChannels.Remove(channel);
        }

        public void UnSubscribeFromAllChannels()
        {
            subscribedChannels.Clear();
        }
    }
}
