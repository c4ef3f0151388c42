/*
 * Resolves a global instance of T lazily. The first access finds an existing component in the
 * loaded scenes, or else creates an object holding T.
 */
using UnityEngine;

namespace PixelStarships
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // Unity's null check means a destroyed instance is looked up again.
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                    if (!instance)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        instance = go.AddComponent<T>();
                        // Only an instance created here survives scene loads; one found in a scene
                        // goes with that scene.
                        DontDestroyOnLoad(go);
                    }
                }
                return instance;
            }
        }
    }
}
