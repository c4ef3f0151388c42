// Stand-in for Unity (UnityEngine.MonoBehaviour), written from its callers.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines and Invoke are handed to StandIn; StartCoroutine by name gives null when the
    /// method returns no IEnumerator.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awakened;
        internal bool enableDelivered;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            object result = StandIn.CallByName(this, methodName);
            return result is IEnumerator routine ? StandIn.StartCoroutine(this, routine, methodName) : null;
        }

        public void StopCoroutine(string methodName) => StandIn.StopCoroutines(this, methodName, null);

        public void StopCoroutine(Coroutine routine) => StandIn.StopCoroutines(this, null, routine);

        public void Invoke(string methodName, float time) => StandIn.AddInvoke(this, methodName, time);
    }
}
