/*
 * Looks up a scene-scoped instance of T on first access. It never creates one, so Instance is null
 * when none is loaded.
 */
using UnityEngine;

namespace PixelStarships
{
    public class TempSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}
