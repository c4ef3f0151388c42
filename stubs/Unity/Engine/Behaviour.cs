// Stand-in for Unity (UnityEngine.Behaviour), written from its callers.
namespace UnityEngine
{
    /// <summary>
    /// Only a MonoBehaviour reports a change of enabled to StandIn.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (this is MonoBehaviour mb)
                {
                    StandIn.EnabledChanged(mb);
                }
            }
        }

        public bool isActiveAndEnabled => !destroyed && enabledValue && owner is not null && owner.activeInHierarchy;
    }
}
