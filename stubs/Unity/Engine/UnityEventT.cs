// Stand-in for Unity (UnityEngine.Events.UnityEvent<T0>), written from its callers.
namespace UnityEngine.Events
{
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
