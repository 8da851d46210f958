// Stand-in for DOTween (DG.Tweening): a small tween runner on the engine's frame loop, with the shortcuts the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        Linear,
        InQuart
    }

    public enum LoopType
    {
        Restart
    }

    public enum RotateMode
    {
        LocalAxisAdd
    }

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal bool started;
        internal bool killed;
        internal Action begin;
        internal Action<float> apply;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;

        internal float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuart: return t * t * t * t;
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        // Advances by dt; returns false once the tween is over.
        internal bool Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < delay)
            {
                return true;
            }
            if (!started)
            {
                started = true;
                if (begin != null)
                {
                    begin();
                }
                if (onStart != null)
                {
                    onStart();
                }
            }
            float time = elapsed - delay;
            while (duration > 0f && time >= duration && (loops < 0 || loops > 1))
            {
                time -= duration;
                elapsed -= duration;
                if (loops > 1)
                {
                    loops--;
                }
            }
            if (duration <= 0f || time >= duration)
            {
                Complete();
                return false;
            }
            apply(Evaluate(time / duration));
            return true;
        }

        internal void Complete()
        {
            killed = true;
            apply(1f);
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    public class Tweener : Tween
    {
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Add(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
        {
            Tweener tween = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
            Engine.Frame -= Tick;
            Engine.Frame += Tick;
            tweens.Add(tween);
            return tween;
        }

        internal static int Kill(UnityEngine.Object target)
        {
            int count = 0;
            foreach (Tween tween in tweens.ToArray())
            {
                if (tween.killed || !ReferenceEquals(tween.target, target))
                {
                    continue;
                }
                count++;
                tween.killed = true;
            }
            tweens.RemoveAll(t => t.killed);
            return count;
        }

        // A tween whose target was destroyed stops without callbacks.
        private static void Tick()
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tween.killed && (tween.target == null || !tween.Advance(Time.deltaTime)))
                {
                    tween.killed = true;
                }
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return TweenRunner.Add(target, duration, () => from = target.alpha, e => target.alpha = from + (endValue - from) * e);
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float from = 0f;
            return TweenRunner.Add(target, duration, () => from = target.volume, e => target.volume = from + (endValue - from) * e);
        }

        // LocalAxisAdd: turns by endValue around the local axes; a Restart loop turns back to the start.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            // The mode argument is never read, and Transform.Rotate turns on the local axes by
            // default, so this matches only DOTween's LocalAxisAdd mode.
            float applied = 0f;
            return TweenRunner.Add(target, duration, null, e =>
            {
                float d = e - applied;
                applied = e;
                target.Rotate(new Vector3(endValue.x * d, endValue.y * d, endValue.z * d));
            });
        }

        /// <summary>
        /// There is no complete flag here, unlike DOTween's DOKill(complete = false), so killed
        /// tweens stay where they are and OnComplete is not called, which is also DOTween's
        /// default.
        /// </summary>
        public static int DOKill(this Component target)
        {
            return TweenRunner.Kill(target);
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>
        /// loopType is ignored and every loop restarts from the start, while DOTween also offers
        /// Yoyo and Incremental loops.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            return t;
        }
    }
}
