// Stands in for the Unity engine (UnityEngine): the frame loop, life cycle, coroutines, scenes and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// What the engine runs and the host drives (through <see cref="EngineHost"/>). Single-threaded: only the
    /// frame loop calls in here.
    /// </summary>
    internal static class Engine
    {
        internal sealed class Scene
        {
            internal int index;
            internal string name;
            internal Action build;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Scene> scenes = new List<Scene>();
        internal static Scene current;
        internal static int frameCount;
        internal static bool quit;
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int deferDepth;
        static bool endOfFrame;
        static Scene pendingScene;
        static AsyncOperation pendingOp;
        static int pendingFrames;

        // ---- messages ----

        /// <summary>The method a message of that name and argument count calls (the most derived, any access).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                MethodInfo[] named = t.GetMethods(flags).Where(m => m.Name == name).ToArray();
                found = named.FirstOrDefault(m => m.GetParameters().Length == argc) ?? named.FirstOrDefault(m => m.GetParameters().Length == 0);
            }
            return methods[key] = found;
        }

        /// <summary>Calls the method; an exception it throws is logged, as Unity does.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static object Send(MonoBehaviour mb, string name, params object[] args)
        {
            return Call(mb, FindMethod(mb.GetType(), name, args.Length), args);
        }

        static void Broadcast(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, name);
        }

        // ---- life cycle ----

        internal static void Added(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            if (deferDepth > 0) pending.Add(mb);
            else if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb && mb.isActiveAndEnabled) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            Send(mb, "OnEnable");
            if (!mb.started && !startQueue.Contains(mb)) startQueue.Add(mb);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Enable(mb);
            else Send(mb, "OnDisable");
        }

        /// <summary>An object went active or inactive in the hierarchy: wake, enable or disable its behaviours and its children's.</summary>
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy != nowActive) return;
                if (!(c is MonoBehaviour mb) || !mb || !mb.awoken && deferDepth > 0 && pending.Contains(mb)) continue;
                if (nowActive)
                {
                    if (!mb.awoken) Wake(mb);
                    else if (mb.enabled) Enable(mb);
                }
                else
                {
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                    StopOwned(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
        }

        /// <summary>Holds Awake and OnEnable of added behaviours until the matching <see cref="Resume"/>.</summary>
        internal static void Defer() { deferDepth++; }

        internal static void Resume()
        {
            if (--deferDepth > 0) return;
            List<MonoBehaviour> list = pending;
            pending = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in list)
                if (mb && !mb.awoken && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] list = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in list)
                {
                    if (!mb || mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
                }
            }
        }

        // ---- destruction ----

        internal static void Destroy(Object obj)
        {
            if (obj && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in list) Kill(o);
            }
        }

        static void Kill(Object o)
        {
            if (!o) return;
            // Destroying a Transform does nothing here and prints no message; Unity logs an error
            // and keeps the Transform.
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
                foreach (Component c in go.components.ToArray()) KillComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = true;
            }
            else if (o is Component c && !(c is Transform))
            {
                KillComponent(c);
                c.gameObject.components.Remove(c);
            }
        }

        static void KillComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && mb.isActiveAndEnabled) Send(mb, "OnDisable");
                if (mb.awoken) Send(mb, "OnDestroy");
                StopOwned(mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || co.done)
            {
                Stop(co);
                return;
            }
            object wait = co.routine.Current;
            co.frame = frameCount;
            co.yieldedAtEnd = endOfFrame;
            if (wait is WaitForSeconds s) co.until = Time.time + s.seconds;
            if (wait is IEnumerator nested) wait = StartCoroutine(co.owner, nested, null);
            co.wait = wait;
        }

        internal static void Stop(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        static void StopOwned(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == mb).ToList()) Stop(co);
        }

        static bool Ready(Coroutine co, bool atEnd)
        {
            object wait = co.wait;
            if (wait is WaitForEndOfFrame) return atEnd && !(co.frame == frameCount && co.yieldedAtEnd);
            if (atEnd) return false;
            if (wait is WaitForSeconds) return co.frame < frameCount && Time.time >= co.until;
            if (wait is Coroutine c) return c.done;
            if (wait is AsyncOperation op) return op.isDone;
            if (wait is WWW www) return www.isDone;
            return co.frame < frameCount;
        }

        static void RunCoroutines(bool atEnd)
        {
            endOfFrame = atEnd;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) Stop(co);
                else if (Ready(co, atEnd)) Step(co);
            }
            endOfFrame = false;
        }

        // ---- scenes ----

        internal static Scene FindScene(int index) { return scenes.FirstOrDefault(s => s.index == index); }
        internal static Scene FindScene(string name) { return scenes.FirstOrDefault(s => s.name == name); }

        /// <summary>Loads the scene at the end of this frame (async: at the end of the next one, progress 0.9 between).</summary>
        internal static AsyncOperation RequestLoad(Scene scene, bool async)
        {
            var op = new AsyncOperation();
            if (scene == null)
            {
                Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings");
                return op;
            }
            pendingScene = scene;
            pendingOp = op;
            pendingFrames = async ? 1 : 0;
            return op;
        }

        /// <summary>
        /// Destroys every object DontDestroyOnLoad did not keep, then builds the scene and wakes it; what its Awake
        /// destroyed is gone before the first frame, so it gets no Start.
        /// </summary>
        internal static void LoadNow(Scene scene)
        {
            ProcessDestroys();
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null && !go.keep && !go.asset) Kill(go);
            current = scene;
            Console.Out.WriteLine("[scene] " + scene.name);
            Defer();
            try
            {
                scene.build();
            }
            finally
            {
                Resume();
            }
            ProcessDestroys();
        }

        static void ProcessLoad()
        {
            if (pendingScene == null) return;
            if (pendingFrames-- > 0)
            {
                pendingOp.progress = 0.9f;
                return;
            }
            Scene scene = pendingScene;
            AsyncOperation op = pendingOp;
            pendingScene = null;
            LoadNow(scene);
            op.progress = 1;
            op.isDone = true;
        }

        // ---- the frame ----

        internal static void Frame()
        {
            // Destroys asked between frames (the host's input, still in the last frame's time) take effect before this
            // frame runs, so a cloud reply its coroutines read at once never meets the old objects.
            ProcessDestroys();
            frameCount++;
            Time.Advance(EngineHost.FrameTime);
            RunStarts();
            // The steps run in one frame have no cap here, unlike the cap Unity's
            // Time.maximumDeltaTime sets.
            for (Time.sinceFixedStep += Time.deltaTime; Time.sinceFixedStep >= Time.fixedDeltaTime - 1e-6f; Time.sinceFixedStep -= Time.fixedDeltaTime)
            {
                Broadcast("FixedUpdate");
                Physics.Step();
            }
            Broadcast("Update");
            RunCoroutines(false);
            NavMeshAgent.StepAll();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            ProcessLoad();
        }

        internal static void Quit()
        {
            if (quit) return;
            quit = true;
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb && mb.awoken && mb.gameObject.activeInHierarchy) Send(mb, "OnApplicationQuit");
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null) Kill(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            scenes.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
            pending.Clear();
            deferDepth = 0;
            current = null;
            pendingScene = null;
            frameCount = 0;
            quit = false;
            Time.Reset();
            Input.Hold(null);
            Input.Hold(null);
            PlayerPrefs.Forget();
            Resources.registered.Clear();
            Physics.Reset();
        }
    }
}
