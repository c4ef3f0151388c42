// Stand-in for Unity: the engine's frame loop and object lifecycle, driven by the host (Tick, RunUntil, Reset, registrations).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class StandIn
    {
        private sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal float due;
        }

        private const float Epsilon = 1e-4f;
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static int deferDepth;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> pendingWake = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static SceneData building;
        private static SceneData dontDestroyScene = new SceneData("DontDestroyOnLoad");
        private static int frame;

        static StandIn()
        {
            ResetScenes();
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void RegisterResource(string path, Object obj)
        {
            resources[path] = obj;
            if (obj is GameObject go)
            {
                RegisterPrefab(go);
            }
        }

        /// <summary>
        /// Host helper: detaches the object, flags it as a prefab and clears its scene, so scene
        /// loads and unloads skip it when destroying scene objects.
        /// </summary>
        public static GameObject RegisterPrefab(GameObject go)
        {
            go.transform.SetParent(null, true);
            bool was = go.activeInHierarchy;
            go.isPrefab = true;
            go.scene = null;
            ActivationChanged(go, was);
            return go;
        }

        public static GameObject RegisterPrefab(Func<GameObject> build)
        {
            GameObject go = null;
            deferDepth++;
            try
            {
                go = build();
            }
            finally
            {
                if (go is not null)
                {
                    RegisterPrefab(go);
                }
                EndDefer();
            }
            return go;
        }

        /// <summary>
        /// Host helper: a change of held sets the down or up flag, which Tick clears at its end, so
        /// a press or release is seen only until the end of the next Tick.
        /// </summary>
        public static void SetMouse(Vector3 position, bool held)
        {
            Input.mousePosition = position;
            if (held != Input.held)
            {
                if (held)
                {
                    Input.down = true;
                }
                else
                {
                    Input.up = true;
                }
                Input.held = held;
            }
        }

        public static void Tick()
        {
            frame++;
            // Game time advances a fixed 1/30 second per Tick, whatever the wall-clock time,
            // unlike Unity's real frame timing; after 30 ticks time is 1.0.
            Time.time = (float)(frame / 30.0);
            if (deferDepth == 0)
            {
                WakePending();
            }
            // An async load runs in full within one Tick once allowSceneActivation is true, where
            // in Unity a load can span several frames.
            foreach (AsyncOperation op in sceneLoads.ToArray())
            {
                if (op.allowSceneActivation)
                {
                    sceneLoads.Remove(op);
                    LoadScene(op.sceneName, op.additive);
                    op.isDone = true;
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.awakened && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
                {
                    Call(mb, "Update");
                }
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.owner.activeInHierarchy)
                {
                    Finish(co);
                }
                else if (IsReady(co))
                {
                    Step(co);
                }
            }
            foreach (PendingInvoke inv in invokes.ToArray())
            {
                if (inv.due <= Time.time + Epsilon)
                {
                    invokes.Remove(inv);
                    if (!inv.owner.destroyed)
                    {
                        Call(inv.owner, inv.methodName);
                    }
                }
            }
            ProcessDestroys();
            Input.down = false;
            Input.up = false;
        }

        /// <summary>
        /// Host helper with no Unity counterpart: it checks done before each Tick and once more
        /// after the last, so maxFrames of 60 covers two seconds of game time, and it returns
        /// whether done became true.
        /// </summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                Tick();
                // Sleeps 1 ms while WWW requests, queued thread-pool items or busy pool workers
                // remain, so background work can progress between ticks.
                if (WaitingForIo())
                {
                    Thread.Sleep(1);
                }
            }
            return done();
        }

        private static bool WaitingForIo()
        {
            if (WWW.inFlight > 0 || ThreadPool.PendingWorkItemCount > 0)
            {
                return true;
            }
            ThreadPool.GetMaxThreads(out int maxWorkers, out _);
            ThreadPool.GetAvailableThreads(out int freeWorkers, out _);
            return maxWorkers - freeWorkers - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0) > 0;
        }

        /// <summary>
        /// Host helper: marks every object and component destroyed without calling OnDisable or
        /// OnDestroy, then clears all engine state, registered scenes and resources, and the cached
        /// PlayerPrefs.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            objects.Clear();
            behaviours.Clear();
            pendingWake.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            sceneLoads.Clear();
            scenes.Clear();
            resources.Clear();
            deferDepth = 0;
            building = null;
            ResetScenes();
            PlayerPrefs.Forget();
            lock (Exceptions)
            {
                Exceptions.Clear();
            }
            OpenedUrls.Clear();
            frame = 0;
            Time.time = 0f;
            Input.mousePosition = Vector3.zero;
            Input.touchCount = 0;
            Input.held = false;
            Input.down = false;
            Input.up = false;
        }

        private static void ResetScenes()
        {
            foreach (SceneData s in loadedScenes)
            {
                s.loaded = false;
            }
            loadedScenes.Clear();
            activeScene = new SceneData(string.Empty) { loaded = true };
            loadedScenes.Add(activeScene);
            dontDestroyScene = new SceneData("DontDestroyOnLoad") { loaded = true };
        }

        internal static void ObjectCreated(GameObject go)
        {
            go.scene = building ?? activeScene;
            objects.Add(go);
            if (deferDepth > 0)
            {
                pendingWake.Add(go);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is not MonoBehaviour mb)
            {
                return;
            }
            behaviours.Add(mb);
            if (deferDepth > 0)
            {
                pendingWake.Add(c.owner);
            }
            else if (c.owner.activeInHierarchy)
            {
                Wake(mb);
            }
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was && !now)
            {
                DisableTree(go);
            }
            else if (!was && now)
            {
                if (deferDepth > 0)
                {
                    pendingWake.Add(go);
                }
                else
                {
                    WakeTree(go);
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awakened || mb.destroyed || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (mb.enabledValue && !mb.enableDelivered)
            {
                mb.enableDelivered = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabledValue && mb.enableDelivered)
            {
                mb.enableDelivered = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void EndDefer()
        {
            deferDepth--;
            if (deferDepth == 0)
            {
                WakePending();
            }
        }

        private static void WakePending()
        {
            while (pendingWake.Count > 0)
            {
                GameObject[] list = pendingWake.ToArray();
                pendingWake.Clear();
                foreach (GameObject go in list)
                {
                    WakeTree(go);
                }
            }
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed)
            {
                return;
            }
            if (!mb.awakened)
            {
                mb.awakened = true;
                Call(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabledValue && !mb.enableDelivered && mb.owner.activeInHierarchy)
            {
                mb.enableDelivered = true;
                Call(mb, "OnEnable");
            }
        }

        private static void WakeTree(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && ReferenceEquals(mb.owner, go))
                {
                    Wake(mb);
                }
            }
            foreach (Transform child in go.rectTransform.children.ToArray())
            {
                WakeTree(child.owner);
            }
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null, null);
                    if (mb.enableDelivered)
                    {
                        mb.enableDelivered = false;
                        Call(mb, "OnDisable");
                    }
                }
            }
            foreach (Transform child in go.rectTransform.children.ToArray())
            {
                DisableTree(child.owner);
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messageCache[(type, name)] = found;
            return found;
        }

        internal static object CallByName(MonoBehaviour mb, string name)
        {
            MethodInfo mi = FindMessage(mb.GetType(), name);
            if (mi == null)
            {
                return null;
            }
            try
            {
                return mi.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Any message that returns IEnumerator starts as a coroutine here, including Awake, Update
        /// and OnEnable, while Unity allows this only for Start and a few other messages.
        /// </summary>
        private static void Call(MonoBehaviour mb, string name)
        {
            if (CallByName(mb, name) is IEnumerator routine)
            {
                StartCoroutine(mb, routine, name);
            }
        }

        internal static bool SendMessage(GameObject go, string name, object value, bool requireReceiver, Func<Type, object, object> convert)
        {
            if (go is null || go.destroyed || !go.activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.destroyed)
                {
                    continue;
                }
                MethodInfo target = null;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour) && target == null; t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(Declared))
                    {
                        int count = mi.Name == name ? mi.GetParameters().Length : -1;
                        if (count == 1 || (count == 0 && target == null))
                        {
                            target = mi;
                        }
                    }
                }
                if (target == null)
                {
                    continue;
                }
                received = true;
                try
                {
                    ParameterInfo[] ps = target.GetParameters();
                    object[] args = ps.Length == 0 ? null : new[] { ConvertArgument(value, ps[0].ParameterType, convert) };
                    object result = target.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                    if (result is IEnumerator routine)
                    {
                        StartCoroutine(mb, routine, name);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (!received && requireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
            return received;
        }

        private static object ConvertArgument(object value, Type type, Func<Type, object, object> convert)
        {
            if (convert != null)
            {
                value = convert(type, value);
            }
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (mb.destroyed || !mb.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = mb, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = yielded;
                co.waitFrame = frame;
                co.waitStart = Time.time;
                return;
            }
        }

        private static bool IsReady(Coroutine co)
        {
            if (co.waitFrame >= frame)
            {
                return false;
            }
            try
            {
                switch (co.waitingOn)
                {
                    case WaitForSeconds seconds:
                        // With 30 ticks per second, WaitForSeconds(0.5) yielded at time 1.0
                        // resumes 15 ticks later, when time reaches 1.5; Epsilon absorbs float
                        // rounding in the comparison.
                        return Time.time + Epsilon >= co.waitStart + seconds.seconds;
                    case CustomYieldInstruction custom:
                        return !custom.keepWaiting;
                    case Coroutine other:
                        return other.finished;
                    case AsyncOperation op:
                        return op.isDone;
                    default:
                        return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish(co);
                return false;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.finished = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour mb, string methodName, Coroutine routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!ReferenceEquals(co.owner, mb))
                {
                    continue;
                }
                bool all = methodName == null && routine == null;
                if (all || (methodName != null && co.methodName == methodName) || ReferenceEquals(co, routine))
                {
                    Finish(co);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour mb, string methodName, float time)
        {
            invokes.Add(new PendingInvoke { owner = mb, methodName = methodName, due = Time.time + time });
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy its GameObject");
                return;
            }
            if (delay <= 0f)
            {
                MarkDestroyed(obj);
            }
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void MarkDestroyed(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
                foreach (Transform child in go.rectTransform.children)
                {
                    MarkDestroyed(child.owner);
                }
            }
        }

        private static void ProcessDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                List<Object> due = new List<Object>();
                foreach (KeyValuePair<Object, float> pair in destroyQueue.ToArray())
                {
                    if (pair.Value <= Time.time + Epsilon)
                    {
                        destroyQueue.Remove(pair);
                        due.Add(pair.Key);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (Object obj in due)
                {
                    FinishDestroy(obj);
                }
            }
        }

        private static void FinishDestroy(Object obj)
        {
            if (obj is GameObject go)
            {
                if (!objects.Contains(go))
                {
                    return;
                }
                MarkDestroyed(go);
                Transform t = go.rectTransform;
                if (t.parentValue is not null)
                {
                    t.parentValue.children.Remove(t);
                    t.parentValue = null;
                }
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.enableDelivered)
                        {
                            mb.enableDelivered = false;
                            Call(mb, "OnDisable");
                        }
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        ReleaseComponent(c);
                    }
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c.owner is null || !c.owner.components.Contains(c))
                {
                    return;
                }
                c.destroyed = true;
                if (c is MonoBehaviour mb && mb.enableDelivered)
                {
                    mb.enableDelivered = false;
                    Call(mb, "OnDisable");
                }
                ReleaseComponent(c);
                c.owner.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void ReleaseComponent(Component c)
        {
            if (c is not MonoBehaviour mb || !behaviours.Contains(mb))
            {
                return;
            }
            if (mb.awakened)
            {
                Call(mb, "OnDestroy");
            }
            StopCoroutines(mb, null, null);
            invokes.RemoveAll(i => ReferenceEquals(i.owner, mb));
            behaviours.Remove(mb);
        }

        private static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.rectTransform.children.ToArray())
            {
                CollectTree(child.owner, tree);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.owner;
            if (go is not null)
            {
                go.rectTransform.Root.owner.scene = dontDestroyScene;
            }
        }

        internal static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in objects)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    return self;
                }
                foreach (Component c in go.components)
                {
                    if (c is T t && !c.destroyed)
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        internal static void LoadScene(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                // Unity logs an error for a scene missing from the build, but here an unregistered
                // name throws ArgumentException, as LoadSceneAsync also does at once.
                throw new ArgumentException("Scene '" + name + "' is not registered (StandIn.RegisterScene)");
            }
            SceneData scene = new SceneData(name);
            if (!additive)
            {
                DestroySceneObjects(loadedScenes);
                foreach (SceneData s in loadedScenes)
                {
                    s.loaded = false;
                }
                loadedScenes.Clear();
                activeScene = scene;
            }
            loadedScenes.Add(scene);
            SceneData previous = building;
            building = scene;
            deferDepth++;
            try
            {
                build?.Invoke();
            }
            finally
            {
                building = previous;
                scene.loaded = true;
                EndDefer();
            }
        }

        internal static AsyncOperation LoadSceneAsync(string name, bool additive)
        {
            if (!scenes.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' is not registered (StandIn.RegisterScene)");
            }
            AsyncOperation op = new AsyncOperation { sceneName = name, additive = additive };
            sceneLoads.Add(op);
            return op;
        }

        internal static AsyncOperation UnloadScene(SceneData scene)
        {
            AsyncOperation op = new AsyncOperation { isDone = true };
            if (scene == null || !loadedScenes.Contains(scene))
            {
                Debug.LogError("UnloadSceneAsync: the scene is not loaded");
                return op;
            }
            DestroySceneObjects(new List<SceneData> { scene });
            scene.loaded = false;
            loadedScenes.Remove(scene);
            if (ReferenceEquals(activeScene, scene))
            {
                // Unity refuses to unload the last loaded scene; here an empty unnamed scene
                // replaces it and becomes active.
                if (loadedScenes.Count == 0)
                {
                    loadedScenes.Add(new SceneData(string.Empty) { loaded = true });
                }
                activeScene = loadedScenes[0];
            }
            return op;
        }

        private static void DestroySceneObjects(List<SceneData> unloaded)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.rectTransform.parentValue is null && !go.destroyed && go.scene != null && unloaded.Contains(go.scene))
                {
                    Destroy(go, 0f);
                }
            }
        }
    }
}
