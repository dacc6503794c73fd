// Stand-in for the Unity engine (not Unity's code): the frame loop, messages, coroutines, Time and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The player loop that Unity runs natively; the host program and tests drive it with Step.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> deferred = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        internal static bool quitRequested;
        private static bool quitSent;

        /// <summary>Fixed physics step, run after FixedUpdate: contacts and collision messages (Physics.cs).</summary>
        internal static Action PhysicsStep = Physics.Step;

        public static bool QuitRequested => quitRequested;
        /// <summary>Application.Quit took effect: OnApplicationQuit went to every behaviour.</summary>
        public static bool HasQuit => quitSent;

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Loads the first scene at once, as the player does at launch.</summary>
        public static void Start(string scene)
        {
            pendingScene = scene;
            LoadPendingScene(false);
        }

        internal static void LoadScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            }
            pendingScene = name;
        }

        private static void LoadPendingScene(bool raise)
        {
            string name = pendingScene;
            pendingScene = null;
            // the latest first, so objects go before those they were built on
            foreach (GameObject go in Objects.Where(g => g.transform.parent == null && !g.keepOnLoad).Reverse().ToList())
            {
                go.DestroyNow();
            }
            sceneBuilders[name]();
            if (raise)
            {
                SceneManager.RaiseLoaded(name);
            }
        }

        /// <summary>Runs one frame of dt seconds of real time.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            // FixedUpdate runs with Time.time and Time.deltaTime still at the frame's values,
            // whereas in Unity they read as fixedTime and fixedDeltaTime inside FixedUpdate.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                PhysicsStep?.Invoke();
            }
            foreach (Behaviour b in Live().Where(b => !b.started).ToList())
            {
                if (b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            RunCoroutines(true);
            foreach (var pair in deferred.Where(p => p.Value <= Time.time).ToList())
            {
                deferred.Remove(pair);
                Object.DestroyImmediate(pair.Key);
            }
            Input.EndFrame();
            if (pendingScene != null)
            {
                LoadPendingScene(true);
            }
            if (quitRequested && !quitSent)
            {
                quitSent = true;
                Broadcast("OnApplicationQuit");
            }
        }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (Behaviour b in Live().ToList())
            {
                if (b.isActiveAndEnabled && (b.started || message.StartsWith("OnApplication")))
                {
                    Send(b, message, args);
                }
            }
        }

        private static IEnumerable<Behaviour> Live() =>
            Objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()).OfType<Behaviour>();

        internal static void Defer(Object obj, float when) => deferred.Add(new KeyValuePair<Object, float>(obj, when));

        /// <summary>Calls a message method (private or inherited, the most derived one) like Unity; exceptions are logged.</summary>
        internal static object Send(object target, string name, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= (args?.Length ?? 0)).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                }
                methods[(type, name)] = m;
            }
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args == null ? null : args.Take(m.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (MonoBehaviour mb in Live().OfType<MonoBehaviour>().ToList())
            {
                foreach (Coroutine c in mb.coroutines.ToList())
                {
                    if (c.Ready(endOfFrame))
                    {
                        c.Advance();
                    }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private object waitFor;
        private float until;
        private int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done || waitFor is WaitForEndOfFrame != endOfFrame || (!endOfFrame && frame == Time.frameCount))
            {
                return false;
            }
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= until;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= until;
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        internal void Advance()
        {
            bool more;
            frame = Time.frameCount;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Stop();
                return;
            }
            waitFor = routine.Current;
            if (waitFor is IEnumerator nested)
            {
                waitFor = owner.StartCoroutine(nested);
            }
            until = waitFor is WaitForSeconds w ? Time.time + w.seconds
                : waitFor is WaitForSecondsRealtime r ? Time.realtimeSinceStartup + r.seconds : 0f;
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Counts the summed frame steps, not a wall clock as in Unity, so in a test run it
        /// advances 1/60 s per frame whatever time really passes.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public override string ToString() => name;
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static AsyncOperation LoadSceneAsync(string name)
        {
            Engine.LoadScene(name);
            // The scene is swapped when an Engine.Step ends; the returned operation has no isDone,
            // progress or completion event, unlike Unity's.
            return new AsyncOperation();
        }

        /// <summary>
        /// The mode is always Single; additive loading is not modelled.
        /// </summary>
        internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
    }
}
