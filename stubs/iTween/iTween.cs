// Stand-in for the iTween tweening library: a small replacement written from the game's calls (ValueTo, MoveTo, PunchScale, Stop, Pause, Resume, Count, tweens).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each running tween is one iTween component on the object it tweens; it advances in Update by
/// Time.deltaTime, sends "onupdate" with the current value every frame and, at the end, the final
/// value, then "oncomplete" once, and destroys itself. Callbacks are sent by method name with
/// SendMessage to onupdatetarget / oncompletetarget (default: the tweened object).
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeOutQuad, easeInOutSine, easeOutBack, easeInBack, easeOutExpo }

    enum Kind { Value, Move, Punch }

    // Every running tween, in start order. Non-readonly: tests reset statics by reflection.
    static List<iTween> running = new List<iTween>();

    Kind kind;
    Hashtable args;
    float duration;
    float speed;
    float delay;
    float elapsed;
    bool started;
    bool paused;
    bool finished;
    EaseType ease;

    // Value tweens: from/to as floats (dims 1), Vector2 (2) or Vector3 (3).
    int dims;
    Vector3 from;
    Vector3 to;
    bool isLocal;
    Vector3 amount;

    /// <summary>Arguments of every running tween (one Hashtable each, with "name" when given and "type").</summary>
    public static List<Hashtable> tweens
    {
        get
        {
            List<Hashtable> list = new List<Hashtable>();
            foreach (iTween t in Live())
                list.Add(t.args);
            return list;
        }
    }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: odd number of arguments");
            return null;
        }
        for (int i = 0; i < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    /// <summary>Nothing to prepare in this stand-in.</summary>
    public static void Init(GameObject target)
    {
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        if (target == null || args == null)
            return;
        if (!args.Contains("from") || !args.Contains("to"))
        {
            Debug.LogError("iTween.ValueTo needs \"from\" and \"to\"");
            return;
        }
        int dims;
        Vector3 from = ToVector(args["from"], out dims);
        int toDims;
        Vector3 to = ToVector(args["to"], out toDims);
        if (dims == 0 || toDims == 0)
        {
            Debug.LogError("iTween.ValueTo: from/to must be float, int, Vector2 or Vector3");
            return;
        }
        iTween t = Create(target, Kind.Value, args, "value");
        t.dims = dims;
        t.from = from;
        t.to = to;
        t.started = false;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        if (target == null || args == null)
            return;
        if (!args.Contains("position"))
        {
            Debug.LogError("iTween.MoveTo needs \"position\"");
            return;
        }
        object position = args["position"];
        Vector3 to = position is Transform ? ((Transform)position).position : ToVector(position, out _);
        // A new move replaces a move still running on the same object.
        StopKind(target, Kind.Move);
        iTween t = Create(target, Kind.Move, args, "move");
        t.to = to;
        t.isLocal = args.Contains("islocal") && Convert.ToBoolean(args["islocal"]);
    }

    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        PunchScale(target, Hash("amount", amount, "time", time));
    }

    public static void PunchScale(GameObject target, Hashtable args)
    {
        if (target == null || args == null)
            return;
        // A new punch replaces one still running on the same object, which first gives the scale back.
        foreach (iTween old in OnObject(target))
        {
            if (old.kind == Kind.Punch)
            {
                if (old.started)
                    old.transform.localScale = old.from;
                old.Remove();
            }
        }
        iTween t = Create(target, Kind.Punch, args, "punch");
        t.amount = args.Contains("amount") ? ToVector(args["amount"], out _) : Vector3.zero;
        t.speed = 0;
    }

    /// <summary>Stops and removes every tween on the object, without their callbacks.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween t in OnObject(target))
            t.Remove();
    }

    public static void Pause(GameObject target)
    {
        foreach (iTween t in OnObject(target))
            t.paused = true;
    }

    public static void Resume(GameObject target)
    {
        foreach (iTween t in OnObject(target))
            t.paused = false;
    }

    /// <summary>
    /// Number of running tweens of a type: "value", "move" (also "position") or "punch" (also "scale").
    /// </summary>
    public static int Count(string type)
    {
        int n = 0;
        foreach (iTween t in Live())
        {
            if (t.IsType(type))
                n++;
        }
        return n;
    }

    bool IsType(string type)
    {
        if (string.IsNullOrEmpty(type))
            return false;
        type = type.ToLowerInvariant();
        switch (kind)
        {
            case Kind.Move: return type == "move" || type == "position" || type == "moveto";
            case Kind.Punch: return type == "punch" || type == "scale" || type == "punchscale";
            default: return type == "value" || type == "valueto";
        }
    }

    static List<iTween> Running
    {
        get
        {
            if (running == null)
                running = new List<iTween>();
            return running;
        }
    }

    // Running tweens whose component still exists.
    static List<iTween> Live()
    {
        Running.RemoveAll(t => t == null || t.finished);
        return new List<iTween>(Running);
    }

    static List<iTween> OnObject(GameObject target)
    {
        List<iTween> list = new List<iTween>();
        if (target == null)
            return list;
        foreach (iTween t in Live())
        {
            if (t.gameObject == target)
                list.Add(t);
        }
        return list;
    }

    static void StopKind(GameObject target, Kind kind)
    {
        foreach (iTween t in OnObject(target))
        {
            if (t.kind == kind)
                t.Remove();
        }
    }

    static iTween Create(GameObject target, Kind kind, Hashtable args, string type)
    {
        iTween t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = new Hashtable(args);
        t.args["type"] = type;
        t.duration = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        t.speed = args.Contains("speed") ? Convert.ToSingle(args["speed"]) : 0f;
        t.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        t.ease = EaseType.easeOutExpo;
        if (args.Contains("easetype"))
        {
            object e = args["easetype"];
            if (e is EaseType)
                t.ease = (EaseType)e;
            else if (e != null)
            {
                EaseType parsed;
                if (Enum.TryParse(e.ToString(), true, out parsed))
                    t.ease = parsed;
            }
        }
        Running.Add(t);
        return t;
    }

    // Takes the tween out of the running list and destroys the component (end of frame).
    void Remove()
    {
        finished = true;
        Running.Remove(this);
        Destroy(this);
    }

    void Update()
    {
        if (finished || paused)
            return;
        float dt = Time.deltaTime;
        if (delay > 0)
        {
            delay -= dt;
            if (delay > 0)
                return;
            dt = -delay;
            delay = 0;
        }
        if (!started)
            Begin();
        elapsed += dt;
        float t = duration <= 0 ? 1f : Math.Min(1f, Math.Max(0f, elapsed / duration));
        Apply(t);
        // A callback may have stopped this tween.
        if (t >= 1f && !finished)
            Complete();
    }

    // Captures the starting state when the delay is over; a speed turns into a time from the distance.
    void Begin()
    {
        started = true;
        if (kind == Kind.Move)
            from = isLocal ? transform.localPosition : transform.position;
        else if (kind == Kind.Punch)
            from = transform.localScale;
        if (speed > 0 && kind != Kind.Punch)
        {
            float dx = to.x - from.x, dy = to.y - from.y, dz = to.z - from.z;
            duration = MathF.Sqrt(dx * dx + dy * dy + dz * dz) / speed;
        }
    }

    void Apply(float t)
    {
        if (kind == Kind.Punch)
        {
            // Out and back: a damped swing that is 0 at both ends.
            float p = t >= 1f ? 0f : (1f - t) * MathF.Sin(t * MathF.PI * 3f);
            transform.localScale = new Vector3(from.x + amount.x * p, from.y + amount.y * p, from.z + amount.z * p);
            return;
        }
        float e = t >= 1f ? 1f : Ease(ease, t);
        Vector3 v = t >= 1f ? to : new Vector3(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e, from.z + (to.z - from.z) * e);
        if (kind == Kind.Move)
        {
            if (isLocal)
                transform.localPosition = v;
            else
                transform.position = v;
            Send("onupdate", "onupdatetarget", null, false);
            return;
        }
        object value;
        if (dims == 1)
            value = v.x;
        else if (dims == 2)
            value = new Vector2(v.x, v.y);
        else
            value = v;
        Send("onupdate", "onupdatetarget", value, true);
    }

    void Complete()
    {
        Remove();
        object param = args.Contains("oncompleteparams") ? args["oncompleteparams"] : null;
        Send("oncomplete", "oncompletetarget", param, param != null);
    }

    void Send(string methodKey, string targetKey, object value, bool withValue)
    {
        if (!args.Contains(methodKey) || args[methodKey] == null)
            return;
        string method = args[methodKey].ToString();
        GameObject target = gameObject;
        if (args.Contains(targetKey))
        {
            object t = args[targetKey];
            target = t as GameObject;
            if (target == null && t is Component && (Component)t != null)
                target = ((Component)t).gameObject;
        }
        if (target == null)
            return;
        if (withValue)
            target.SendMessage(method, value);
        else
            target.SendMessage(method);
    }

    static Vector3 ToVector(object o, out int dims)
    {
        if (o is Vector3)
        {
            dims = 3;
            return (Vector3)o;
        }
        if (o is Vector2)
        {
            dims = 2;
            Vector2 v = (Vector2)o;
            return new Vector3(v.x, v.y, 0);
        }
        if (o is float || o is int || o is double || o is long)
        {
            dims = 1;
            return new Vector3(Convert.ToSingle(o), 0, 0);
        }
        dims = 0;
        return Vector3.zero;
    }

    /// <summary>Eased progress for t in [0, 1] (back easings overshoot).</summary>
    static float Ease(EaseType type, float t)
    {
        const float c1 = 1.70158f;
        const float c3 = c1 + 1f;
        switch (type)
        {
            case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
            case EaseType.easeOutBack: return 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f);
            case EaseType.easeInBack: return c3 * t * t * t - c1 * t * t;
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
            default: return t;
        }
    }
}
