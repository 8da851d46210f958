// Stand-in for LeanTween: value, move and delayed-call tweens (linear) run on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

public class LTDescr
{
    internal GameObject target;
    internal bool hasTarget;
    internal float time;
    internal float elapsed;
    internal bool started;
    internal bool done;
    internal Action begin;
    internal Action<float> apply;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public int id { get; internal set; }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        this.onUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    // Advances by dt; returns false once the tween is over.
    internal bool Advance(float dt)
    {
        if (!started)
        {
            started = true;
            if (begin != null)
            {
                begin();
            }
        }
        elapsed += dt;
        float t = time > 0f ? Math.Min(1f, elapsed / time) : 1f;
        if (apply != null)
        {
            apply(t);
        }
        if (t < 1f)
        {
            return true;
        }
        done = true;
        if (onComplete != null)
        {
            onComplete();
        }
        return false;
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static int lastId;

    /// <summary>
    /// maxSimultaneousTweens is ignored and nothing is set up here, whereas LeanTween's init sizes
    /// its tween pool with it.
    /// </summary>
    public static void init(int maxSimultaneousTweens)
    {
    }

    public static void cancel(int uniqueId)
    {
        foreach (LTDescr tween in tweens)
        {
            if (tween.id == uniqueId)
            {
                tween.done = true;
            }
        }
        tweens.RemoveAll(t => t.done);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        LTDescr tween = Add(gameObject, time);
        tween.apply = t =>
        {
            if (tween.onUpdate != null)
            {
                tween.onUpdate(from + (to - from) * t);
            }
        };
        return tween;
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        LTDescr tween = Add(null, delayTime);
        tween.onComplete = callback;
        return tween;
    }

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
    {
        LTDescr tween = Add(gameObject, delayTime);
        tween.onComplete = callback;
        return tween;
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = default(Vector3);
        LTDescr tween = Add(gameObject, time);
        tween.begin = () => from = transform.position;
        tween.apply = t => transform.position = Lerp(from, to, t);
        return tween;
    }

    public static LTDescr moveY(GameObject gameObject, float to, float time)
    {
        Transform transform = gameObject.transform;
        float from = 0f;
        LTDescr tween = Add(gameObject, time);
        tween.begin = () => from = transform.position.y;
        tween.apply = t =>
        {
            Vector3 position = transform.position;
            transform.position = new Vector3(position.x, from + (to - from) * t, position.z);
        };
        return tween;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform transform = gameObject.transform;
        Vector3 from = default(Vector3);
        LTDescr tween = Add(gameObject, time);
        tween.begin = () => from = transform.localPosition;
        tween.apply = t => transform.localPosition = Lerp(from, to, t);
        return tween;
    }

    private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    private static LTDescr Add(GameObject gameObject, float time)
    {
        LTDescr tween = new LTDescr { target = gameObject, hasTarget = !ReferenceEquals(gameObject, null), time = time, id = ++lastId };
        Engine.Frame -= Tick;
        Engine.Frame += Tick;
        tweens.Add(tween);
        return tween;
    }

    // A tween whose GameObject was destroyed stops without callbacks.
    private static void Tick()
    {
        foreach (LTDescr tween in tweens.ToArray())
        {
            if (!tween.done && ((tween.hasTarget && tween.target == null) || !tween.Advance(Time.deltaTime)))
            {
                tween.done = true;
            }
        }
        tweens.RemoveAll(t => t.done);
    }
}
