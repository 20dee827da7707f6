// The engine stand-in's frame loop (the part of Unity that runs a player): one thread, a
// SynchronizationContext so that every await comes back to it, and per frame: Time, posted continuations,
// Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, then the objects destroyed this frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Timer
        {
            public string Name; public double Due; public float Repeat; public Action Action; public bool Cancelled;
            public void Cancel() => Cancelled = true;
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == loopThread) d(state);
                else { using var done = new ManualResetEventSlim(); posted.Enqueue(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly LoopContext context = new LoopContext();
        static Thread loopThread;
        static double lastFrame;
        static float fixedDue;

        /// <summary>When above zero, every frame advances Time by this many seconds instead of the real time passed.</summary>
        public static float FixedStep { get; set; }
        /// <summary>Frames per second the loop keeps to in Run and RunUntil (real-time mode).</summary>
        public static int FrameRate { get; set; } = 60;

        internal static event Action FrameStart;
        internal static event Action AfterUpdate;
        internal static event Action EndOfFrame;

        internal static double RealTime => clock.Elapsed.TotalSeconds;
        public static bool IsLoopThread => Thread.CurrentThread == loopThread;

        /// <summary>Makes the calling thread the loop's thread and installs the loop's SynchronizationContext.</summary>
        public static void Install()
        {
            loopThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Post(Action action) => posted.Enqueue(action);

        internal static Timer After(float seconds, Action action) => Every(null, null, seconds, -1f, action);
        internal static Timer Every(MonoBehaviour owner, string name, float delay, float repeat, Action action)
        {
            var t = new Timer { Name = name, Due = Time.time + delay, Repeat = repeat, Action = action };
            lock (timers) timers.Add(t);
            return t;
        }

        internal static void DestroyAtEndOfFrame(Object obj) { lock (toDestroy) if (!toDestroy.Contains(obj)) toDestroy.Add(obj); }
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) Lifecycle.DestroyGameObject(go);
            else if (obj is Component c) Lifecycle.DestroyComponent(c);
            else if (!ReferenceEquals(obj, null) && !obj.destroyed) { if (obj is ScriptableObject so) so.Teardown(); obj.OnDestroyed(); }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (loopThread == null) Install();
            double now = RealTime;
            float dt = FixedStep > 0 ? FixedStep : (float)Math.Min(now - lastFrame, Time.maximumDeltaTime);
            if (Time.frameCount == 0 && FixedStep <= 0) dt = 0.02f;
            lastFrame = now;
            Time.Advance(dt);
            FrameStart?.Invoke();
            RunPosted();
            RunTimers();
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (Lifecycle.Started.Add(mb)) Lifecycle.Call(mb, "Start");
            // FixedUpdate: once for each fixed step (Time.fixedDeltaTime) of game time the frame covers, before Update.
            for (fixedDue += Time.deltaTime; fixedDue >= Time.fixedDeltaTime; fixedDue -= Time.fixedDeltaTime)
                foreach (MonoBehaviour mb in LiveBehaviours())
                    if (Lifecycle.Started.Contains(mb) && mb.isActiveAndEnabled) Lifecycle.Call(mb, "FixedUpdate");
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (Lifecycle.Started.Contains(mb) && mb.isActiveAndEnabled) Lifecycle.Call(mb, "Update");
            foreach (MonoBehaviour mb in Running()) foreach (Coroutine c in mb.coroutines.ToArray()) c.Tick(false);
            RunPosted();
            AfterUpdate?.Invoke();
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (Lifecycle.Started.Contains(mb) && mb.isActiveAndEnabled) Lifecycle.Call(mb, "LateUpdate");
            // OnGUI after LateUpdate, as Unity's GUI passes run: on the active behaviours that have one (GUI.Pass keeps what they lay out).
            GUI.Pass(LiveBehaviours().Where(mb => Lifecycle.Started.Contains(mb) && Lifecycle.Has(mb, "OnGUI")).ToList(), mb => Lifecycle.Call(mb, "OnGUI"));
            foreach (MonoBehaviour mb in Running()) foreach (Coroutine c in mb.coroutines.ToArray()) c.Tick(true);
            EndOfFrame?.Invoke();
            Object[] doomed;
            lock (toDestroy) { doomed = toDestroy.ToArray(); toDestroy.Clear(); }
            foreach (Object o in doomed) DestroyNow(o);
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
            => GameObject.All.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(m => m.isActiveAndEnabled && Lifecycle.Awoken.Contains(m));

        // Coroutines run while their GameObject is active, even when the behaviour itself is disabled.
        static IEnumerable<MonoBehaviour> Running()
            => GameObject.All.ToArray().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(m => m.coroutines.Count > 0 && !m.destroyed);

        static void RunPosted()
        {
            int n = posted.Count;
            while (n-- > 0 && posted.TryDequeue(out Action a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunTimers()
        {
            Timer[] due;
            lock (timers) { timers.RemoveAll(t => t.Cancelled); due = timers.Where(t => t.Due <= Time.time).ToArray(); }
            foreach (Timer t in due)
            {
                if (t.Cancelled) continue;
                if (t.Repeat > 0) t.Due += t.Repeat; else { t.Cancelled = true; }
                try { t.Action(); }
                catch (Exception e) { Debug.LogException(e is System.Reflection.TargetInvocationException ti ? ti.InnerException : e); }
            }
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; true when it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
                Pace();
            }
            return condition();
        }

        /// <summary>The player leaves the app (OnApplicationFocus(false), then OnApplicationPause(true)) or comes back to it
        /// (OnApplicationPause(false), then OnApplicationFocus(true)), as the device reports it to every live behaviour.</summary>
        public static void Focus(bool focused)
        {
            foreach (string name in focused ? new[] { "OnApplicationPause", "OnApplicationFocus" } : new[] { "OnApplicationFocus", "OnApplicationPause" })
                foreach (MonoBehaviour mb in LiveBehaviours().ToArray()) Lifecycle.Call(mb, name, name == "OnApplicationPause" ? !focused : focused);
        }

        /// <summary>Runs frames until Application.Quit is called.</summary>
        public static void Run() => RunUntil(() => Application.QuitRequested, int.MaxValue);

        static void Pace()
        {
            if (FixedStep > 0 || FrameRate <= 0) return;
            double wait = lastFrame + 1.0 / FrameRate - RealTime;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static float realtimeSinceStartup => (float)EngineHost.RealTime;
        public static double realtimeSinceStartupAsDouble => EngineHost.RealTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        internal static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
