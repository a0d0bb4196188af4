// Stand-in for iTween (iTween): each call adds a tween component to its target that runs on the engine's frames (delay, ease, loop/ping-pong), moves, scales, rotates, punches, shakes, fades or sends values, and calls oncomplete by SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart,
        easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo,
        easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc, linear, spring, easeInBounce, easeOutBounce,
        easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic, punch
    }

    public enum LoopType { none, loop, pingPong }

    enum Kind { MoveTo, MoveBy, ScaleTo, RotateTo, RotateBy, PunchScale, PunchRotation, ShakePosition, ShakeRotation, ValueTo, FadeTo, ColorTo }

    Kind m_Kind;
    Hashtable m_Args;
    float m_Time = 1f, m_Delay, m_Elapsed;
    EaseType m_Ease = EaseType.easeOutExpo;
    LoopType m_Loop = LoopType.none;
    bool m_IsLocal, m_Started, m_Reverse;
    Vector3 m_From, m_To;
    Vector3[] m_Path;
    Quaternion m_FromRot, m_ToRot;
    object m_ValueFrom, m_ValueTo;
    Color[] m_FromColors;
    Color m_ToColor;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }
    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }
    public static void MoveBy(GameObject target, Vector3 amount, float time) { MoveBy(target, Hash("amount", amount, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, Kind.ScaleTo, args); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, Kind.RotateTo, args); }
    public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, Kind.RotateBy, args); }
    public static void RotateBy(GameObject target, Vector3 amount, float time) { RotateBy(target, Hash("amount", amount, "time", time)); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, Kind.PunchScale, args); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
    public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, Kind.PunchRotation, args); }
    public static void PunchRotation(GameObject target, Vector3 amount, float time) { PunchRotation(target, Hash("amount", amount, "time", time)); }
    public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, Kind.ShakePosition, args); }
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { ShakePosition(target, Hash("amount", amount, "time", time)); }
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, Kind.ShakeRotation, args); }
    public static void ShakeRotation(GameObject target, Vector3 amount, float time) { ShakeRotation(target, Hash("amount", amount, "time", time)); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.ValueTo, args); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, Kind.FadeTo, args); }
    public static void FadeTo(GameObject target, float alpha, float time) { FadeTo(target, Hash("alpha", alpha, "time", time)); }
    public static void ColorTo(GameObject target, Hashtable args) { Launch(target, Kind.ColorTo, args); }
    public static void ColorTo(GameObject target, Color color, float time) { ColorTo(target, Hash("color", color, "time", time)); }

    /// <summary>Stops every tween on the target at once, where it stands.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var tween in target.GetComponents<iTween>()) Destroy(tween);
    }

    /// <summary>Stops every tween on the target, and on its children too when includechildren is set.</summary>
    public static void Stop(GameObject target, bool includechildren)
    {
        if (target == null) return;
        if (!includechildren) { Stop(target); return; }
        foreach (var tween in target.GetComponentsInChildren<iTween>(true)) Destroy(tween);
    }

    public static void Stop()
    {
        foreach (var tween in FindObjectsOfType<iTween>()) Destroy(tween);
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null) return;
        // Runs alongside any tween already on the target. iTween itself stops an older running
        // tween of the same kind on that object, so here two MoveTo calls both drive the
        // transform.
        var tween = target.AddComponent<iTween>();
        tween.m_Kind = kind;
        tween.m_Args = args ?? new Hashtable();
        tween.Configure();
    }

    void Configure()
    {
        // A speed is not turned into a time here: a speed without a time gives one second, where
        // iTween divides the distance by the speed.
        if (m_Args.Contains("time")) m_Time = Convert.ToSingle(m_Args["time"]);
        else if (m_Args.Contains("speed")) m_Time = 1f;
        if (m_Args.Contains("delay")) m_Delay = Convert.ToSingle(m_Args["delay"]);
        if (m_Args.Contains("easetype")) m_Ease = ParseEnum(m_Args["easetype"], m_Ease);
        if (m_Args.Contains("looptype")) m_Loop = ParseEnum(m_Args["looptype"], m_Loop);
        if (m_Args.Contains("islocal")) m_IsLocal = Convert.ToBoolean(m_Args["islocal"]);
        if (m_Kind == Kind.PunchScale || m_Kind == Kind.PunchRotation || m_Kind == Kind.ShakePosition || m_Kind == Kind.ShakeRotation)
            m_Ease = EaseType.linear;
    }

    static T ParseEnum<T>(object value, T fallback) where T : struct
    {
        if (value is T typed) return typed;
        return value != null && Enum.TryParse(value.ToString(), true, out T parsed) ? parsed : fallback;
    }

    Vector3 Axes(Vector3 start, string vectorKey)
    {
        var v = start;
        if (m_Args.Contains(vectorKey))
        {
            var value = m_Args[vectorKey];
            if (value is Transform t) v = vectorKey == "rotation" ? t.eulerAngles : vectorKey == "scale" ? t.localScale : t.position;
            else v = value is Vector2 flat ? (Vector3)flat : (Vector3)value;
        }
        if (m_Args.Contains("x")) v.x = Convert.ToSingle(m_Args["x"]);
        if (m_Args.Contains("y")) v.y = Convert.ToSingle(m_Args["y"]);
        if (m_Args.Contains("z")) v.z = Convert.ToSingle(m_Args["z"]);
        return v;
    }

    Vector3 Amount()
    {
        return Axes(Vector3.zero, "amount");
    }

    void Begin()
    {
        m_Started = true;
        var tr = transform;
        switch (m_Kind)
        {
            case Kind.MoveTo:
                m_From = m_IsLocal ? tr.localPosition : tr.position;
                if (m_Args.Contains("path") && m_Args["path"] is Vector3[] path && path.Length > 0)
                {
                    m_Path = new Vector3[path.Length + 1];
                    m_Path[0] = m_From;
                    Array.Copy(path, 0, m_Path, 1, path.Length);
                    m_To = path[path.Length - 1];
                }
                else m_To = Axes(m_From, "position");
                break;
            case Kind.MoveBy:
                // Moves along world axes and ignores any space argument, whereas iTween's MoveBy
                // moves in the object's own space by default.
                m_From = tr.position;
                m_To = m_From + Amount();
                break;
            case Kind.ScaleTo:
                m_From = tr.localScale;
                m_To = Axes(m_From, "scale");
                break;
            case Kind.RotateTo:
                m_From = m_IsLocal ? tr.localEulerAngles : tr.eulerAngles;
                m_FromRot = Quaternion.Euler(m_From);
                m_ToRot = Quaternion.Euler(Axes(m_From, "rotation"));
                break;
            case Kind.RotateBy:
                m_From = tr.localEulerAngles;
                m_To = m_From + Amount() * 360f;
                break;
            case Kind.PunchScale:
                m_From = tr.localScale;
                m_To = Amount();
                break;
            case Kind.PunchRotation:
            case Kind.ShakeRotation:
                m_From = tr.localEulerAngles;
                m_To = Amount();
                break;
            case Kind.ShakePosition:
                m_From = m_IsLocal ? tr.localPosition : tr.position;
                m_To = Amount();
                break;
            case Kind.ValueTo:
                m_ValueFrom = m_Args["from"];
                m_ValueTo = m_Args["to"];
                break;
            case Kind.FadeTo:
            case Kind.ColorTo:
                var renderers = GetComponentsInChildren<Renderer>();
                m_FromColors = new Color[renderers.Length];
                for (int i = 0; i < renderers.Length; i++)
                    m_FromColors[i] = renderers[i].sharedMaterial != null ? renderers[i].sharedMaterial.color : Color.white;
                m_ToColor = m_Args.Contains("color") ? (Color)m_Args["color"] : Color.white;
                break;
        }
    }

    void Update()
    {
        if (m_Delay > 0f)
        {
            m_Delay -= Time.deltaTime;
            if (m_Delay > 0f) return;
        }
        if (!m_Started) Begin();

        // Uses scaled frame time only; iTween's ignoretimescale argument, which runs a tween on
        // real time, is not read here.
        m_Elapsed += Time.deltaTime;
        float t = m_Time > 0f ? Mathf.Clamp01(m_Elapsed / m_Time) : 1f;
        Apply(m_Reverse ? 1f - t : t);
        if (t < 1f) return;

        switch (m_Loop)
        {
            case LoopType.loop:
                m_Elapsed = 0f;
                if (m_Kind == Kind.RotateBy) { m_From = m_To; m_To = m_From + Amount() * 360f; }
                return;
            case LoopType.pingPong:
                m_Elapsed = 0f;
                m_Reverse = !m_Reverse;
                return;
        }

        Destroy(this);
        // Only oncomplete is called at the end, and onupdate only for ValueTo. The onstart
        // callback and the per-frame onupdate that iTween sends for every tween are not raised.
        Callback("oncomplete", "oncompletetarget", m_Args.Contains("oncompleteparams") ? m_Args["oncompleteparams"] : null);
    }

    void Apply(float t)
    {
        float e = Ease(m_Ease, t);
        var tr = transform;
        switch (m_Kind)
        {
            case Kind.MoveTo:
                var p = m_Path != null ? OnPath(e) : Vector3.LerpUnclamped(m_From, m_To, e);
                if (m_IsLocal) tr.localPosition = p; else tr.position = p;
                break;
            case Kind.MoveBy:
                tr.position = Vector3.LerpUnclamped(m_From, m_To, e);
                break;
            case Kind.ScaleTo:
                tr.localScale = Vector3.LerpUnclamped(m_From, m_To, e);
                break;
            case Kind.RotateTo:
                var r = Quaternion.SlerpUnclamped(m_FromRot, m_ToRot, e);
                if (m_IsLocal) tr.localRotation = r; else tr.rotation = r;
                break;
            case Kind.RotateBy:
                tr.localEulerAngles = Vector3.LerpUnclamped(m_From, m_To, e);
                break;
            case Kind.PunchScale:
                tr.localScale = m_From + m_To * Punch(t);
                break;
            case Kind.PunchRotation:
                tr.localEulerAngles = m_From + m_To * Punch(t);
                break;
            case Kind.ShakePosition:
                var offset = t < 1f ? Vector3.Scale(m_To, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1f - t) : Vector3.zero;
                if (m_IsLocal) tr.localPosition = m_From + offset; else tr.position = m_From + offset;
                break;
            case Kind.ShakeRotation:
                tr.localEulerAngles = m_From + (t < 1f ? Vector3.Scale(m_To, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1f - t) : Vector3.zero);
                break;
            case Kind.ValueTo:
                Callback("onupdate", "onupdatetarget", Interpolate(m_ValueFrom, m_ValueTo, e));
                break;
            case Kind.FadeTo:
            case Kind.ColorTo:
                var renderers = GetComponentsInChildren<Renderer>();
                for (int i = 0; i < renderers.Length && i < m_FromColors.Length; i++)
                {
                    if (renderers[i].sharedMaterial == null) continue;
                    var target = m_Kind == Kind.FadeTo
                        ? new Color(m_FromColors[i].r, m_FromColors[i].g, m_FromColors[i].b, m_Args.Contains("alpha") ? Convert.ToSingle(m_Args["alpha"]) : m_FromColors[i].a)
                        : m_ToColor;
                    // Changes the shared material, so every object using it changes colour too;
                    // iTween sets the renderer's own material instances.
                    renderers[i].sharedMaterial.color = Color.LerpUnclamped(m_FromColors[i], target, e);
                }
                break;
        }
    }

    /// <summary>
    /// Follows straight segments, not iTween's curved spline through the points. With the start and
    /// two path points, m_Path has 3 entries, so e = 0.75 gives scaled = 1.5 and i = 1, which is
    /// the midpoint of the last segment.
    /// </summary>
    Vector3 OnPath(float e)
    {
        float scaled = Mathf.Clamp01(e) * (m_Path.Length - 1);
        int i = Mathf.Min((int)scaled, m_Path.Length - 2);
        return Vector3.Lerp(m_Path[i], m_Path[i + 1], scaled - i);
    }

    static object Interpolate(object from, object to, float e)
    {
        switch (from)
        {
            case Vector3 a: return Vector3.LerpUnclamped(a, (Vector3)to, e);
            case Vector2 a: return Vector2.LerpUnclamped(a, (Vector2)to, e);
            case Color a: return Color.LerpUnclamped(a, (Color)to, e);
            case Rect a:
                var b = (Rect)to;
                return new Rect(Mathf.LerpUnclamped(a.x, b.x, e), Mathf.LerpUnclamped(a.y, b.y, e), Mathf.LerpUnclamped(a.width, b.width, e), Mathf.LerpUnclamped(a.height, b.height, e));
            default: return Mathf.LerpUnclamped(Convert.ToSingle(from), Convert.ToSingle(to), e);
        }
    }

    void Callback(string methodKey, string targetKey, object value)
    {
        if (!m_Args.Contains(methodKey)) return;
        var target = m_Args.Contains(targetKey) && m_Args[targetKey] is GameObject go ? go : gameObject;
        if (target == null) return;
        var method = m_Args[methodKey];
        if (method is string name) target.SendMessage(name, value, SendMessageOptions.DontRequireReceiver);
        else if (method is Action<object> action) action(value);
    }

    /// <summary>
    /// A sine of three full waves fading linearly to zero, whereas iTween's punch curve decays
    /// exponentially. At t = 0.25 it gives sin(1.5π) × 0.75 = -0.75.
    /// </summary>
    static float Punch(float t)
    {
        if (t <= 0f || t >= 1f) return 0f;
        return Mathf.Sin(t * Mathf.PI * 6f) * (1f - t);
    }

    static float Ease(EaseType type, float t)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case EaseType.linear: return t;
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case EaseType.easeInCubic: return t * t * t;
            case EaseType.easeOutCubic: { float u = t - 1f; return u * u * u + 1f; }
            case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutQuart: { float u = t - 1f; return 1f - u * u * u * u; }
            case EaseType.easeInOutQuart: { if (t < 0.5f) return 8f * t * t * t * t; float u = t - 1f; return 1f - 8f * u * u * u * u; }
            case EaseType.easeInQuint: return t * t * t * t * t;
            case EaseType.easeOutQuint: { float u = t - 1f; return 1f + u * u * u * u * u; }
            case EaseType.easeInOutQuint: { if (t < 0.5f) return 16f * t * t * t * t * t; float u = t - 1f; return 1f + 16f * u * u * u * u * u; }
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case EaseType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInOutExpo:
                if (t <= 0f || t >= 1f) return t;
                return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
            case EaseType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
            case EaseType.easeOutCirc: { float u = t - 1f; return Mathf.Sqrt(1f - u * u); }
            case EaseType.easeInOutCirc:
                return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
            case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
            case EaseType.easeInOutBack:
            {
                float s2 = s * 1.525f;
                if (t < 0.5f) return 2f * t * t * ((s2 + 1f) * 2f * t - s2);
                float u = 2f * t - 2f;
                return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
            }
            case EaseType.easeOutBounce: return Bounce(t);
            case EaseType.easeInBounce: return 1f - Bounce(1f - t);
            case EaseType.easeInOutBounce: return t < 0.5f ? (1f - Bounce(1f - 2f * t)) / 2f : (1f + Bounce(2f * t - 1f)) / 2f;
            case EaseType.easeOutElastic:
                if (t <= 0f || t >= 1f) return t;
                return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case EaseType.easeInElastic:
                if (t <= 0f || t >= 1f) return t;
                return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
            case EaseType.easeInOutElastic:
                if (t <= 0f || t >= 1f) return t;
                return t < 0.5f
                    ? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * (2f * Mathf.PI / 4.5f))) / 2f
                    : Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * (2f * Mathf.PI / 4.5f)) / 2f + 1f;
            case EaseType.spring:
                return Mathf.Lerp(0f, 1f, (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t)));
            case EaseType.punch: return Punch(t);
            default: return t;
        }
    }

    static float Bounce(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}
