// Stand-in for Unity (UnityEngine.Coroutine), written from its callers: what StartCoroutine returns.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int waitFrame;
        internal float waitStart;
        internal bool finished;

        internal Coroutine()
        {
        }
    }
}
