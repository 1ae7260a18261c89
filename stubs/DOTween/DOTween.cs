// Stand-in for DOTween (namespace DG.Tweening, with the DG.Tweening.Core and DG.Tweening.Plugins.Options
// namespaces the game imports): DOTween.To (float, Vector2, Vector3, Color), DOTween.Sequence, Tween/Tweener/Sequence and the chained
// settings and controls the game calls, the Ease enum, TweenCallback, and RawImage.DOColor.
// Plain stand-in: nothing is interpolated. A playing tween applies its end value on the next frame and
// then runs its callbacks (a sequence does so for its parts in time order, then its own OnComplete);
// played backwards it puts back the start value it read when it first ran. Frames come from the
// player's FrameStarting hook (TweenRunner below).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine
    }

    public abstract class Tween
    {
        internal bool playing = true;
        internal bool forward = true;
        internal bool atEnd;
        internal bool started;
        internal bool autoKill = true;
        internal bool killed;
        internal bool nested;
        internal float duration;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;

        // Brings the tween to its end (forward) or back to its start, as it would be after playing through.
        internal abstract void GoToEnd();

        internal abstract void GoToStart();

        // Called once per frame by the runner for each top-level tween.
        internal void Step()
        {
            if (killed || !playing) return;
            if (forward && !atEnd)
            {
                GoToEnd();
                atEnd = true;
                playing = false;
                if (onComplete != null) onComplete();
                if (autoKill) killed = true;
            }
            else if (!forward && atEnd)
            {
                GoToStart();
                atEnd = false;
                playing = false;
            }
            else
            {
                playing = false;
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Action start;
        private readonly Action end;
        private readonly Action restore;

        internal Tweener(Action capture, Action applyEnd, Action applyStart, float duration)
        {
            start = capture;
            end = applyEnd;
            restore = applyStart;
            this.duration = duration;
        }

        internal override void GoToEnd()
        {
            if (!started)
            {
                start();
                started = true;
            }
            end();
        }

        internal override void GoToStart()
        {
            if (started) restore();
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float time;
            public int order;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastAppendTime;
        private int nextOrder;
        private int nextPrependOrder = -1;

        internal Sequence()
        {
        }

        private void Add(float time, Tween tween, TweenCallback callback, bool prepend)
        {
            if (tween != null)
            {
                tween.nested = true;
                tween.playing = false;
            }
            Item item = new Item();
            item.time = time;
            item.order = prepend ? nextPrependOrder-- : nextOrder++;
            item.tween = tween;
            item.callback = callback;
            items.Add(item);
            items.Sort((a, b) => a.time != b.time ? a.time.CompareTo(b.time) : a.order.CompareTo(b.order));
            if (tween != null) duration = Math.Max(duration, time + tween.duration);
        }

        public Sequence Append(Tween t)
        {
            lastAppendTime = duration;
            Add(duration, t, null, false);
            return this;
        }

        public Sequence Join(Tween t)
        {
            Add(lastAppendTime, t, null, false);
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            Add(atPosition, t, null, false);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(duration, null, callback, false);
            return this;
        }

        public Sequence PrependCallback(TweenCallback callback)
        {
            Add(0f, null, callback, true);
            return this;
        }

        internal override void GoToEnd()
        {
            started = true;
            foreach (Item item in items.ToArray())
            {
                if (item.callback != null)
                {
                    item.callback();
                }
                else if (!item.tween.killed)
                {
                    item.tween.GoToEnd();
                    item.tween.atEnd = true;
                    if (item.tween.onComplete != null) item.tween.onComplete();
                }
            }
        }

        internal override void GoToStart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Tween t = items[i].tween;
                if (t != null && !t.killed)
                {
                    t.GoToStart();
                    t.atEnd = false;
                }
            }
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, setter, endValue, duration);
        }

        private static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            T startValue = default(T);
            Tweener t = new Tweener(() => startValue = getter(), () => setter(endValue), () => setter(startValue), duration);
            TweenRunner.Add(t);
            return t;
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenRunner.Add(s);
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.ease = Ease.Unset;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (t.killed) return;
            t.forward = true;
            t.playing = true;
        }

        public static void PlayBackwards(this Tween t)
        {
            if (t.killed) return;
            t.forward = false;
            t.playing = true;
        }

        // Goes back to the start at once and plays forward from there.
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t.killed) return;
            if (t.atEnd) t.GoToStart();
            t.atEnd = false;
            t.forward = true;
            t.playing = true;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this RawImage target, Color endValue, float duration)
        {
            return DOTween.To(() => target.color, x => target.color = x, endValue, duration);
        }
    }

    // Steps every live top-level tween once per frame, at the start of the frame (the player's
    // FrameStarting hook), so a tween made during a frame acts on the next one.
    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                UnityStandIn.Player.FrameStarting += Step;
                hooked = true;
            }
            tweens.Add(t);
        }

        private static void Step()
        {
            Tween[] now = tweens.ToArray();
            foreach (Tween t in now)
            {
                if (t.nested) continue;
                try
                {
                    t.Step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            tweens.RemoveAll(t => t.killed || t.nested);
        }
    }
}

namespace DG.Tweening.Core
{
    // Imported by the game with nothing used; a namespace of another assembly needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    // Imported by the game with nothing used; a namespace of another assembly needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
