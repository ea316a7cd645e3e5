// Stand-in for the iTween plug-in (called members only): moves and scales over game time, then sends "oncomplete".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Each running tween is an iTween component on its target; it interpolates in Update and removes itself when done.
public class iTween : MonoBehaviour
{
    enum Kind { Move, Scale }

    static readonly List<iTween> running = new List<iTween>();

    Kind kind;
    bool local;
    Vector3 from, to;
    float duration, elapsed;
    string onComplete;
    GameObject onCompleteTarget;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    // Keys: x, y, z, time (default 1 s), islocal, oncomplete, oncompletetarget (default: the moved object).
    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = args["islocal"] is bool b && b;
        Vector3 start = local ? target.transform.localPosition : target.transform.position;
        Vector3 end = start;
        if (args["x"] != null) end.x = Convert.ToSingle(args["x"]);
        if (args["y"] != null) end.y = Convert.ToSingle(args["y"]);
        if (args["z"] != null) end.z = Convert.ToSingle(args["z"]);
        float time = args["time"] != null ? Convert.ToSingle(args["time"]) : 1f;
        Launch(target, Kind.Move, local, start, end, time, args["oncomplete"] as string, args["oncompletetarget"] as GameObject);
    }

    // Moves to a world position.
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        Launch(target, Kind.Move, false, target.transform.position, position, time, null, null);
    }

    // Moves by a world-space amount.
    public static void MoveAdd(GameObject target, Vector3 amount, float time)
    {
        Vector3 start = target.transform.position;
        Launch(target, Kind.Move, false, start, start + amount, time, null, null);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Launch(target, Kind.Scale, true, target.transform.localScale, scale, time, null, null);
    }

    // Jumps to scale at once and tweens back to the current localScale.
    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        Vector3 end = target.transform.localScale;
        target.transform.localScale = scale;
        Launch(target, Kind.Scale, true, scale, end, time, null, null);
    }

    static void Launch(GameObject go, Kind kind, bool local, Vector3 start, Vector3 end, float time, string oncomplete, GameObject oncompletetarget)
    {
        for (int i = running.Count - 1; i >= 0; i--)
        {
            iTween old = running[i];
            if (old == null) running.RemoveAt(i);
            else if (old.gameObject == go && old.kind == kind)
            {
                running.RemoveAt(i);
                Destroy(old);
            }
        }
        iTween tw = go.AddComponent<iTween>();
        tw.kind = kind;
        tw.local = local;
        tw.from = start;
        tw.to = end;
        tw.duration = time;
        tw.onComplete = oncomplete;
        tw.onCompleteTarget = oncompletetarget;
        running.Add(tw);
    }

    void Update()
    {
        if (!running.Contains(this)) { Destroy(this); return; }
        elapsed += Time.deltaTime;
        float p = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
        Vector3 v = Vector3.Lerp(from, to, p);
        if (kind == Kind.Scale) transform.localScale = v;
        else if (local) transform.localPosition = v;
        else transform.position = v;
        if (p < 1f) return;
        running.Remove(this);
        Destroy(this);
        if (!string.IsNullOrEmpty(onComplete))
            (onCompleteTarget != null ? onCompleteTarget : gameObject).SendMessage(onComplete);
    }
}
