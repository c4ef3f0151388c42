// Stand-in for the iTween plug-in, written from its callers: linear tweens moved frame by frame, callbacks by name.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    private enum Kind
    {
        Position,
        LocalPosition,
        Scale,
        Color,
        Value
    }

    private Kind kind;
    private object from;
    private object to;
    private float duration = 1f;
    private float delay;
    private float elapsed;
    private bool completed;
    private Hashtable args;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[((string)args[i]).ToLowerInvariant()] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        bool local = args["islocal"] is bool b && b;
        Vector3 start = local ? target.transform.localPosition : target.transform.position;
        Vector3 end = args["position"] is Vector3 p ? p : Axes(args, start);
        Launch(target, args, local ? Kind.LocalPosition : Kind.Position, start, end);
    }

    public static void MoveBy(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Vector3 start = target.transform.localPosition;
        Vector3 amount = args["amount"] is Vector3 a ? a : Axes(args, Vector3.zero);
        Launch(target, args, Kind.LocalPosition, start, start + amount);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Vector3 start = target.transform.localScale;
        Vector3 end = args["scale"] is Vector3 s ? s : Axes(args, start);
        Launch(target, args, Kind.Scale, start, end);
    }

    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Vector3 end = target.transform.localScale;
        Vector3 start = args["scale"] is Vector3 s ? s : Axes(args, end);
        target.transform.localScale = start;
        Launch(target, args, Kind.Scale, start, end);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        object start = args["from"];
        object end = args["to"];
        if (start is int || end is int || start is float || end is float || start is double || end is double)
        {
            start = Convert.ToSingle(start);
            end = Convert.ToSingle(end);
        }
        else if (start is Vector2 || end is Vector2)
        {
            start = start is Vector3 s3 ? (Vector2)s3 : start;
            end = end is Vector3 e3 ? (Vector2)e3 : end;
        }
        Launch(target, args, Kind.Value, start, end);
    }

    public static void ColorTo(GameObject target, Color color, float time) => ColorTo(target, Hash("color", color, "time", time));

    public static void ColorTo(GameObject target, Hashtable args)
    {
        args = Clean(args);
        Graphic graphic = target.GetComponent<Graphic>();
        Color start = graphic is not null ? graphic.color : Color.white;
        Color end = args["color"] is Color c ? c : new Color(Float(args, "r", start.r), Float(args, "g", start.g), Float(args, "b", start.b), Float(args, "a", start.a));
        Launch(target, args, Kind.Color, start, end);
    }

    private static Hashtable Clean(Hashtable args)
    {
        Hashtable table = new Hashtable();
        foreach (DictionaryEntry e in args)
        {
            table[((string)e.Key).ToLowerInvariant()] = e.Value;
        }
        return table;
    }

    private static float Float(Hashtable args, string key, float fallback) => args[key] == null ? fallback : Convert.ToSingle(args[key]);

    private static Vector3 Axes(Hashtable args, Vector3 fallback) => new Vector3(Float(args, "x", fallback.x), Float(args, "y", fallback.y), Float(args, "z", fallback.z));

    private static void Launch(GameObject target, Hashtable args, Kind kind, object start, object end)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = start;
        tween.to = end;
        tween.args = args;
        // Only time and delay are read for timing, so easetype, looptype, speed and onstart, which
        // iTween honours, have no effect here.
        tween.duration = Float(args, "time", 1f);
        tween.delay = Float(args, "delay", 0f);
    }

    private void Update()
    {
        if (completed)
        {
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed < delay)
        {
            return;
        }
        float t = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
        object value = Interpolate(t);
        Apply(value);
        if (args["onupdate"] is string onUpdate)
        {
            Callback("onupdatetarget", onUpdate, value);
        }
        if (t >= 1f)
        {
            completed = true;
            if (args["oncomplete"] is string onComplete)
            {
                Callback("oncompletetarget", onComplete, args["oncompleteparams"]);
            }
            Destroy(this);
        }
    }

    private object Interpolate(float t)
    {
        switch (from)
        {
            case float f:
                return Mathf.Lerp(f, Convert.ToSingle(to), t);
            case Vector2 v2:
                return Vector2.Lerp(v2, (Vector2)to, t);
            case Vector3 v3:
                return Vector3.Lerp(v3, (Vector3)to, t);
            case Color c:
                return Color.Lerp(c, (Color)to, t);
            default:
                // Any other value, such as a Rect, jumps to the end value on the last frame
                // instead of moving smoothly as iTween's ValueTo does.
                return t >= 1f ? to : from;
        }
    }

    private void Apply(object value)
    {
        switch (kind)
        {
            case Kind.Position:
                transform.position = (Vector3)value;
                break;
            case Kind.LocalPosition:
                transform.localPosition = (Vector3)value;
                break;
            case Kind.Scale:
                transform.localScale = (Vector3)value;
                break;
            case Kind.Color:
                // Only Graphic components on this object are recoloured, whereas iTween's ColorTo
                // also reaches renderer materials and lights and, by default, child objects.
                foreach (Component c in gameObject.components)
                {
                    if (c is Graphic graphic)
                    {
                        graphic.color = (Color)value;
                    }
                }
                break;
        }
    }

    private void Callback(string targetKey, string method, object value)
    {
        GameObject target = args[targetKey] as GameObject ?? gameObject;
        StandIn.SendMessage(target, method, value, false, ConvertValue);
    }

    private static object ConvertValue(Type type, object value)
    {
        if (value is float f && type == typeof(int))
        {
            return Mathf.RoundToInt(f);
        }
        if (value is int i && type == typeof(float))
        {
            return (float)i;
        }
        if (value is Vector2 v2 && type == typeof(Vector3))
        {
            return (Vector3)v2;
        }
        if (value is Vector3 v3 && type == typeof(Vector2))
        {
            return (Vector2)v3;
        }
        return value;
    }
}
