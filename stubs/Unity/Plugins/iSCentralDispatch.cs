// Stand-in for the SPINACH iSCentralDispatch plug-in, written from its callers: logs what it is asked.
using UnityEngine;

namespace SPINACH.iSCentralDispatch
{
    public class iSCentralDispatch
    {
        public static void InitDispatchRuntime() => Debug.Log("iSCentralDispatch: InitDispatchRuntime");
    }
}
