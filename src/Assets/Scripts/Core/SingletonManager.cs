/*
 * Gives each manager subclass a static Instance that forwards to Singleton<T>.Instance, where each
 * subclass passes itself as T.
 */
using UnityEngine;

namespace PixelStarships
{
    public class SingletonManager<T> : SimpleManager where T : MonoBehaviour
    {
        public static T Instance
        {
            get { return Singleton<T>.Instance; }
        }
    }
}
