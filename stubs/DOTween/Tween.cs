// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences played on the engine's frame loop.
// A tween waits its delay, captures its start value when it starts, moves its value along its ease over
// its duration, loops, and raises OnUpdate / OnComplete / OnKill.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Unset (the value of a field nobody set) plays as the default ease, OutQuad.
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, OutCubic, InOutCubic, OutQuart, OutExpo, OutCirc, OutElastic, InBack, OutBack, InOutBack, OutBounce, Flash }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, WorldAxisAdd, LocalAxisAdd }

    public enum LogBehaviour { Verbose }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal Func<float, float> easeCurve;
        internal bool unscaled, playing = true, active = true, started, completed, autoKill = true;
        internal object target;
        internal GameObject link;
        internal Sequence parent;
        internal TweenCallback onUpdate, onComplete, onKill;

        internal Tween() { TweenRunner.Add(this); }

        // Full length including the delay; infinite loops give +infinity.
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        public bool IsActive() => parent != null ? parent.IsActive() : active;

        public Tween Play() { playing = true; return this; }

        public void Complete()
        {
            if (!active || parent != null) return;
            GotoEnd();
            Kill();
        }

        // Tweens nested in a sequence are driven by it and are not killed on their own.
        public void Kill(bool complete = false)
        {
            if (!active || parent != null) return;
            if (complete && !completed) GotoEnd();
            active = false;
            onKill?.Invoke();
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitForTween(this);

        sealed class WaitForTween : CustomYieldInstruction
        {
            readonly Tween tween;
            public WaitForTween(Tween tween) { this.tween = tween; }
            public override bool keepWaiting => tween.IsActive() && !tween.completed;
        }

        internal virtual void Startup() { }

        // Renders the value at loop index `loop` and eased progress `t` in 0..1 (before easing for sequences).
        internal abstract void Render(int loop, float t);

        // Puts the tween at `time` seconds from its creation, delay included.
        internal void Goto(float time)
        {
            if (time < delay)
            {
                if (started && parent != null) Render(0, 0f); // a sequence playing backwards
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            float t = time - delay;
            bool done = loops >= 0 && t >= duration * loops;
            int loop;
            float p;
            if (done) { loop = Math.Max(loops, 1) - 1; p = 1f; }
            else if (duration <= 0f) { loop = 0; p = 1f; }
            else { loop = (int)(t / duration); p = (t - loop * duration) / duration; }
            bool back = loopType == LoopType.Yoyo && (loop & 1) == 1;
            Render(loop, back ? 1f - p : p);
            onUpdate?.Invoke();
            if (done && !completed)
            {
                completed = true;
                onComplete?.Invoke();
            }
        }

        // An endless tween ends on its end value.
        void GotoEnd()
        {
            if (loops >= 0) { Goto(FullDuration); return; }
            Goto(delay);
            Render(0, 1f);
            completed = true;
            onComplete?.Invoke();
        }

        internal void ResetForLoop()
        {
            completed = false;
        }

        internal float Eased(float p)
        {
            if (easeCurve != null) return easeCurve(p);
            return EaseManager.Evaluate(ease, p, overshoot);
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        // `startup` captures the start value; `apply` sets the value at a progress (0 = start, 1 = end, outside
        // 0..1 for overshooting eases).
        internal Tweener(float duration, Action startup, Action<float> apply)
        {
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        internal Action<object> from;

        public Tweener From(float fromValue) { from?.Invoke(fromValue); return this; }

        internal override void Startup() => startup?.Invoke();

        internal override void Render(int loop, float t)
        {
            apply(Eased(t));
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;
        int lastLoop = -1;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { lastStart = duration; return Insert(duration, t); }

        public Sequence Join(Tween t) => Insert(lastStart, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || t.parent != null) return this;
            t.parent = this;
            lastStart = atPosition;
            items.Add(new Item { at = atPosition, tween = t });
            if (t.loops >= 0) duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            lastStart = duration;
            items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        internal override void Render(int loop, float t)
        {
            if (loop != lastLoop)
            {
                lastLoop = loop;
                foreach (var i in items) { i.fired = false; i.tween?.ResetForLoop(); }
            }
            float time = Eased(t) * duration;
            foreach (var i in items.ToArray())
            {
                // At the sequence's end each nested tween is at its own end (time - at may round a hair short of it).
                if (i.tween != null) i.tween.Goto(t >= 1f && i.tween.loops >= 0 ? Math.Max(time - i.at, i.tween.FullDuration) : time - i.at);
                else if (!i.fired && time >= i.at) { i.fired = true; i.callback?.Invoke(); }
            }
        }
    }

    // Plays the live tweens once per frame, after Update, in scaled or unscaled time.
    static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked) { hooked = true; EngineHost.AfterUpdate += Tick; }
            tweens.Add(t);
        }

        internal static List<Tween> Live()
        {
            tweens.RemoveAll(t => !t.active || t.parent != null);
            return new List<Tween>(tweens);
        }

        static void Tick()
        {
            foreach (var t in Live())
            {
                if (!t.active || t.parent != null) continue;
                // A tween whose target or linked object was destroyed stops, as DOTween's safe mode does.
                if ((t.target is UnityEngine.Object o && o == null) || (!ReferenceEquals(t.link, null) && t.link == null)) { t.Kill(); continue; }
                if (!t.playing || t.completed) continue;
                try
                {
                    t.elapsed += t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                    t.Goto(t.elapsed);
                    if (t.completed && t.autoKill) t.Kill();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill();
                }
            }
        }
    }
}
