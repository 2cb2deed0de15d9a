// Stand-in for GoKit (tweens of properties over the frames): Go.to, GoTweenConfig, GoTween, GoTweenChain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum GoEaseType { Linear, QuadIn, QuadOut, QuadInOut, BackIn, BackOut, BounceIn, BounceOut }
public enum GoLoopType { RestartFromBeginning, PingPong }
public enum GoShakeType { Position, Scale, Eulers }

public abstract class AbstractGoTween
{
    internal bool paused;
    internal bool finished;
    internal Action<AbstractGoTween> completeHandler;

    public void pause() { paused = true; }
    public void play() { paused = false; }
    public void destroy() { finished = true; Go.tweens.Remove(this); }

    /// <summary>Advances by dt; true once the tween has run its course.</summary>
    internal abstract bool Tick(float dt);

    internal void Complete()
    {
        finished = true;
        if (completeHandler != null) completeHandler(this);
    }
}

public class GoTweenConfig
{
    internal readonly List<Prop> props = new List<Prop>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal int iterations = 1;
    internal GoLoopType loopType;
    internal Action<AbstractGoTween> complete;

    /// <summary>One tweened property: how to read it, how to write it, its end value.</summary>
    internal class Prop
    {
        public Func<object, object> get;
        public Action<object, object> set;
        public object end;
        public bool relative;
        public Vector3 shake;
        public int frameMod = 1;
        public object start;
    }

    GoTweenConfig Add(Func<object, object> get, Action<object, object> set, object end, bool relative)
    {
        props.Add(new Prop { get = get, set = set, end = end, relative = relative });
        return this;
    }

    static Transform T(object o) { return o as Transform ?? ((Component)o).transform; }

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add(o => T(o).position, (o, v) => T(o).position = (Vector3)v, endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add(o => T(o).localPosition, (o, v) => T(o).localPosition = (Vector3)v, endValue, isRelative); }
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add(o => T(o).localScale, (o, v) => T(o).localScale = (Vector3)v, endValue, isRelative); }
    public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false) { return Add(o => T(o).rotation, (o, v) => T(o).rotation = (Quaternion)v, endValue, isRelative); }

    public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false)
    {
        return Add(o => T(o).localEulerAngles, (o, v) => T(o).localEulerAngles = (Vector3)v, endValue, isRelative);
    }

    /// <summary>A float property or field of the target, found by name.</summary>
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        Func<object, MemberInfo> member = o => (MemberInfo)o.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? o.GetType().GetField(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        return Add(o => { var m = member(o); return m is PropertyInfo ? ((PropertyInfo)m).GetValue(o) : ((FieldInfo)m).GetValue(o); },
            (o, v) => { var m = member(o); if (m is PropertyInfo) ((PropertyInfo)m).SetValue(o, v); else ((FieldInfo)m).SetValue(o, v); },
            endValue, isRelative);
    }

    /// <summary>Random offsets from the start position, fading to nothing by the end, where the target is back at its start.</summary>
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        Func<object, object> get = o => useLocalProperties ? T(o).localPosition : T(o).position;
        Action<object, object> set = (o, v) => { if (useLocalProperties) T(o).localPosition = (Vector3)v; else T(o).position = (Vector3)v; };
        if (shakeType == GoShakeType.Scale) { get = o => T(o).localScale; set = (o, v) => T(o).localScale = (Vector3)v; }
        else if (shakeType == GoShakeType.Eulers) { get = o => T(o).localEulerAngles; set = (o, v) => T(o).localEulerAngles = (Vector3)v; }
        props.Add(new Prop { get = get, set = set, shake = shakeMagnitude, frameMod = Math.Max(1, frameMod) });
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType) { this.easeType = easeType; return this; }
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType) { this.iterations = iterations; this.loopType = loopType; return this; }
    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete) { complete = onComplete; return this; }
}

public class GoTween : AbstractGoTween
{
    internal readonly object target;
    readonly float duration;
    readonly GoTweenConfig config;
    float elapsed;
    bool prepared;
    int frames;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        this.config = config;
        completeHandler = config.complete;
    }

    public void restart()
    {
        elapsed = 0f;
        finished = false;
        if (prepared) Apply(0f);
        if (!Go.tweens.Contains(this)) Go.tweens.Add(this);
    }

    static float Ease(GoEaseType type, float t)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case GoEaseType.QuadIn: return t * t;
            case GoEaseType.QuadOut: return -t * (t - 2f);
            case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case GoEaseType.BackIn: return t * t * ((s + 1f) * t - s);
            case GoEaseType.BackOut: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
            case GoEaseType.BounceIn: return 1f - Ease(GoEaseType.BounceOut, 1f - t);
            case GoEaseType.BounceOut:
                if (t < 1f / 2.75f) return 7.5625f * t * t;
                if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            default: return t;
        }
    }

    static object Lerp(object a, object b, float t)
    {
        if (a is float) return (float)a + ((float)b - (float)a) * t;
        if (a is Quaternion) return Quaternion.Slerp((Quaternion)a, (Quaternion)b, t);
        Vector3 va = (Vector3)a, vb = (Vector3)b;
        return va + (vb - va) * t;
    }

    static object Add(object a, object b)
    {
        if (a is float) return (float)a + (float)b;
        if (a is Quaternion) return (Quaternion)a * (Quaternion)b;
        return (Vector3)a + (Vector3)b;
    }

    void Apply(float t)
    {
        frames++;
        foreach (GoTweenConfig.Prop p in config.props)
        {
            if (p.end == null)
            {
                if (t >= 1f || t <= 0f) p.set(target, p.start);
                else if (frames % p.frameMod == 0)
                {
                    Vector3 r = UnityEngine.Random.insideUnitSphere;
                    Vector3 m = p.shake * (1f - t);
                    p.set(target, (Vector3)p.start + new Vector3(r.x * m.x, r.y * m.y, r.z * m.z));
                }
                continue;
            }
            object end = p.relative ? Add(p.start, p.end) : p.end;
            p.set(target, Lerp(p.start, end, Ease(config.easeType, t)));
        }
    }

    internal override bool Tick(float dt)
    {
        if (target is UnityEngine.Object && (UnityEngine.Object)target == null) return true;
        if (!prepared)
        {
            prepared = true;
            foreach (GoTweenConfig.Prop p in config.props) p.start = p.get(target);
        }
        elapsed += dt;
        int iterations = Math.Max(1, config.iterations);
        float total = duration * iterations;
        float e = Math.Min(elapsed, total);
        int iteration = duration > 0f ? Math.Min((int)(e / duration), iterations - 1) : iterations - 1;
        float t = duration > 0f ? (e - iteration * duration) / duration : 1f;
        if (config.loopType == GoLoopType.PingPong && iteration % 2 == 1) t = 1f - t;
        Apply(t);
        return elapsed >= total;
    }
}

public class GoTweenChain : AbstractGoTween
{
    readonly List<AbstractGoTween> items = new List<AbstractGoTween>();

    public GoTweenChain() { Go.tweens.Add(this); }

    public GoTweenChain append(AbstractGoTween tween)
    {
        Go.tweens.Remove(tween);
        items.Add(tween);
        return this;
    }

    public GoTweenChain setOnCompleteHandler(Action<AbstractGoTween> onComplete) { completeHandler = onComplete; return this; }

    internal override bool Tick(float dt)
    {
        while (items.Count > 0)
        {
            if (!items[0].Tick(dt)) return false;
            items[0].Complete();
            items.RemoveAt(0);
            dt = 0f;
        }
        return true;
    }
}

/// <summary>
/// A static class stepped through the EngineLoop.TweenStep hook and emptied on ResetHooks; GoKit's
/// Go is a MonoBehaviour singleton that steps its tweens from its own Update.
/// </summary>
public static class Go
{
    internal static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();

    static Go()
    {
        EngineLoop.TweenStep += Step;
        EngineLoop.ResetHooks += tweens.Clear;
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        tweens.Add(tween);
        return tween;
    }

    public static void killAllTweensWithTarget(object obj)
    {
        tweens.RemoveAll(t => t is GoTween && ReferenceEquals(((GoTween)t).target, obj));
    }

    static void Step()
    {
        foreach (AbstractGoTween t in tweens.ToList())
        {
            if (t.paused || t.finished || !tweens.Contains(t)) continue;
            if (!t.Tick(Time.deltaTime)) continue;
            tweens.Remove(t);
            t.Complete();
        }
    }
}
