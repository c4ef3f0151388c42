// Stand-in for Unity (UnityEngine.Component), written from its callers.
namespace UnityEngine
{
    /// <summary>
    /// Name, transform and every lookup or message forward to the owning GameObject set by
    /// AddComponent or Cloner.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        internal override string GetName() => owner?.name;

        internal override void SetName(string value)
        {
            if (owner is not null)
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null) => owner.SendMessage(methodName, value);
    }
}
