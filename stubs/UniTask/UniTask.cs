// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks): UniTask and UniTaskVoid as thin wrappers over Task,
// with async method builders, and the frame-loop awaits the game uses (Yield, Delay). Continuations return to
// the loop thread through the SynchronizationContext the engine loop installs.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Initialization, EarlyUpdate, FixedUpdate, PreUpdate, Update, PreLateUpdate, PostLateUpdate }

    public enum DelayType { DeltaTime, UnscaledDeltaTime, Realtime }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Task task;

        internal UniTask(Task task) { this.task = task; }

        public TaskAwaiter GetAwaiter() => (task ?? Task.CompletedTask).GetAwaiter();

        /// <summary>
        /// The timing argument is ignored in this stub, and the continuation always runs from
        /// EngineHost.FrameStart at the start of the next frame. UniTask resumes in the player-loop
        /// phase that was named.
        /// </summary>
        public static YieldAwaitable Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update) => default;

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        /// <summary>
        /// delayTiming is ignored in this stub, and every delay is checked at frame start. UniTask
        /// checks a delay in the player-loop phase that was named.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (cancellationToken.IsCancellationRequested) return new UniTask(Task.FromCanceled(cancellationToken));
            return new UniTask(DelayTimer.Start((float)delayTimeSpan.TotalSeconds, delayType, cancellationToken));
        }
    }

    // Resumes the awaiting code on the loop thread in the next frame.
    public readonly struct YieldAwaitable
    {
        public Awaiter GetAwaiter() => default;

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => DelayTimer.NextFrame(continuation);
            public void UnsafeOnCompleted(Action continuation) => DelayTimer.NextFrame(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;

        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    // Fire-and-forget: an exception is logged (a cancellation is not), as nobody awaits the method.
    public struct AsyncUniTaskVoidMethodBuilder
    {
        AsyncTaskMethodBuilder inner;

        public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
            inner.SetResult();
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    // Waits counted on the frame loop, run at the start of each frame (before Update, as UniTask's Update timing):
    // next-frame continuations, and delays from the frame after the call.
    sealed class DelayTimer
    {
        static readonly List<DelayTimer> timers = new List<DelayTimer>();
        static List<Action> nextFrame = new List<Action>();
        static bool hooked;

        readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        readonly float seconds;
        readonly DelayType type;
        readonly int startFrame;
        readonly Stopwatch watch;
        float elapsed;
        CancellationTokenRegistration registration;

        DelayTimer(float seconds, DelayType type)
        {
            this.seconds = seconds;
            this.type = type;
            startFrame = Time.frameCount;
            if (type == DelayType.Realtime) watch = Stopwatch.StartNew();
        }

        static void Hook()
        {
            if (!hooked) { hooked = true; EngineHost.FrameStart += Tick; }
        }

        internal static void NextFrame(Action continuation)
        {
            lock (timers) { Hook(); nextFrame.Add(continuation); }
        }

        internal static Task Start(float seconds, DelayType type, CancellationToken token)
        {
            var timer = new DelayTimer(seconds, type);
            if (token.CanBeCanceled) timer.registration = token.Register(() => timer.tcs.TrySetCanceled(token));
            lock (timers) { Hook(); timers.Add(timer); }
            return timer.tcs.Task;
        }

        static void Tick()
        {
            DelayTimer[] due;
            List<Action> resume;
            lock (timers) { due = timers.ToArray(); resume = nextFrame; nextFrame = new List<Action>(); }
            foreach (var a in resume)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var t in due)
            {
                if (!t.tcs.Task.IsCompleted && !t.Advance()) continue;
                lock (timers) timers.Remove(t);
                t.registration.Dispose();
                t.tcs.TrySetResult(true);
            }
        }

        bool Advance()
        {
            if (Time.frameCount == startFrame) return false;
            if (type == DelayType.Realtime) return watch.Elapsed.TotalSeconds >= seconds;
            elapsed += type == DelayType.DeltaTime ? Time.deltaTime : Time.unscaledDeltaTime;
            return elapsed >= seconds;
        }
    }
}
