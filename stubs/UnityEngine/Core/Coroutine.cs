// Stand-in for Unity's coroutines and yield instructions: a coroutine is a stack of IEnumerators that the
// frame loop resumes once a frame, after Update (WaitForEndOfFrame: at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        int advancedFrame = -1;
        internal IEnumerator Root { get; }
        internal string MethodName { get; }
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            MethodName = routine.GetType().Name.StartsWith("<") ? routine.GetType().Name.Substring(1, Math.Max(0, routine.GetType().Name.IndexOf('>') - 1)) : null;
            stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            owner.coroutines.Remove(this);
        }

        // Resumes the coroutine when what it waits for is over; endOfFrame marks the end-of-frame pass.
        internal void Tick(bool endOfFrame)
        {
            if (Done) return;
            if (waitingOn is WaitForEndOfFrame) { if (!endOfFrame) return; }
            else if (endOfFrame || advancedFrame == Time.frameCount || !Ready()) return;
            Advance();
        }

        bool Ready()
        {
            switch (waitingOn)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= w.until;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                // Unity does not wait on a yielded Task and resumes such a coroutine on the next
                // frame, whereas this stub waits until the Task completes.
                case System.Threading.Tasks.Task t: return t.IsCompleted;
                // WaitForFixedUpdate falls here, so it resumes on the next frame after Update,
                // unlike Unity, which resumes it after the next FixedUpdate.
                default: return true;
            }
        }

        internal void Advance()
        {
            waitingOn = null;
            advancedFrame = Time.frameCount;
            while (!Done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (Done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is WaitForSeconds w) { w.until = Time.time + w.seconds; waitingOn = w; return; }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                return;
            }
            if (stack.Count == 0) Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        // The wait starts when first asked and re-arms when over, so the same instance can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = EngineHost.RealTime + waitTime;
                if (EngineHost.RealTime < until) return true;
                until = -1;
                return false;
            }
        }
        public override void Reset() => until = -1;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> completedHandlers;
        public bool isDone { get; private set; }
        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else completedHandlers += value; }
            remove { completedHandlers -= value; }
        }

        // Marks the operation done and raises `completed`; stand-ins call it on the loop thread.
        protected internal void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }
}
