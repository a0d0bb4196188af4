// Stand-in for NGUI's EventDelegate (NGUI): a callback or a target's method by name, with parameters; lists of them are executed in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;
        object mValue;
        public Type expectedType = typeof(void);

        public Parameter() { }
        public Parameter(UnityEngine.Object obj, string field) { this.obj = obj; this.field = field; }
        public Parameter(object val) { mValue = val; }

        public object value
        {
            get
            {
                if (mValue != null) return mValue;
                if (obj != null && !string.IsNullOrEmpty(this.field))
                {
                    var t = obj.GetType();
                    var p = t.GetProperty(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (p != null) return p.GetValue(obj, null);
                    var f = t.GetField(this.field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) return f.GetValue(obj);
                }
                return obj;
            }
            set { mValue = value; }
        }

        public Type type { get { return mValue != null ? mValue.GetType() : obj != null ? obj.GetType() : typeof(void); } }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    Callback mCachedCallback;
    public bool oneShot = false;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCachedCallback = null; } }
    /// <summary>
    /// Setting target or method name keeps the old parameter entries: a new method that takes as
    /// many arguments reuses them, and the target setter never touches them. NGUI's setters discard
    /// them.
    /// </summary>
    public string methodName { get { return mMethodName; } set { mMethodName = value; mCachedCallback = null; ResolveParameters(); } }

    public Parameter[] parameters
    {
        get { if (mParameters == null) ResolveParameters(); return mParameters; }
    }

    public bool isValid { get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }
    public bool isEnabled { get { return mCachedCallback != null || (mTarget != null && mTarget.enabled); } }

    MethodInfo FindMethod()
    {
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
        for (var t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == mMethodName) return m;
        }
        return null;
    }

    void ResolveParameters()
    {
        var m = FindMethod();
        int n = m == null ? 0 : m.GetParameters().Length;
        if (mParameters == null || mParameters.Length != n)
        {
            mParameters = new Parameter[n];
            for (int i = 0; i < n; i++) mParameters[i] = new Parameter { expectedType = m.GetParameters()[i].ParameterType };
        }
    }

    void Set(Callback call)
    {
        Clear();
        if (call == null) return;
        if (call.Target is MonoBehaviour mb && call.Method != null && !call.Method.Name.Contains("<"))
        {
            mTarget = mb; mMethodName = call.Method.Name;
        }
        mCachedCallback = call;
    }

    public void Set(MonoBehaviour target, string methodName)
    {
        Clear();
        mTarget = target; mMethodName = methodName;
        ResolveParameters();
    }

    public void Clear() { mTarget = null; mMethodName = null; mCachedCallback = null; mParameters = null; }

    public bool Execute()
    {
        if (mCachedCallback != null) { mCachedCallback(); return true; }
        // The method is looked up by reflection on every call here. NGUI caches it after the first
        // lookup.
        var m = FindMethod();
        if (m == null) return false;
        var ps = m.GetParameters();
        var args = new object[ps.Length];
        var parms = parameters;
        for (int i = 0; i < ps.Length; i++)
            args[i] = i < parms.Length && parms[i] != null ? parms[i].value : (ps[i].HasDefaultValue ? ps[i].DefaultValue : null);
        var r = m.Invoke(m.IsStatic ? null : mTarget, args);
        if (r is System.Collections.IEnumerator e && mTarget != null) mTarget.StartCoroutine(e);
        return true;
    }

    public override string ToString() { return mTarget != null ? mTarget.GetType().Name + "/" + mMethodName : (mCachedCallback != null ? "[delegate]" : null); }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count;)
        {
            var del = list[i];
            if (del != null)
            {
                try { del.Execute(); }
                catch (Exception ex) { Debug.LogException(ex); }
                if (i >= list.Count) break;
                if (list[i] != del) continue;
                if (del.oneShot) { list.RemoveAt(i); continue; }
            }
            ++i;
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list != null) foreach (var d in list) if (d != null && d.isValid) return true;
        return false;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        var del = new EventDelegate(callback);
        list.Clear();
        list.Add(del);
        return del;
    }

    public static void Set(List<EventDelegate> list, EventDelegate del)
    {
        if (list == null) return;
        list.Clear();
        list.Add(del);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (var d in list) if (d != null && d.Equals(callback)) return d;
        var del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev) { Add(list, ev, ev != null && ev.oneShot); }

    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list == null || ev == null) return;
        foreach (var d in list) if (d != null && d.Equals(ev)) return;
        var copy = ev.mCachedCallback != null ? new EventDelegate(ev.mCachedCallback) : new EventDelegate(ev.mTarget, ev.mMethodName);
        copy.oneShot = oneShot;
        // The copy takes the same array instance as ev, so replacing an entry through one delegate
        // changes the other. NGUI copies the entries into a new array.
        if (ev.mParameters != null) copy.mParameters = ev.mParameters;
        list.Add(copy);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].Equals(callback)) { list.RemoveAt(i); return true; }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].Equals(ev)) { list.RemoveAt(i); return true; }
        return false;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return !isValid;
        if (obj is Callback cb)
        {
            if (mCachedCallback != null && mCachedCallback.Equals(cb)) return true;
            return cb.Target is MonoBehaviour mb && mTarget == mb && mMethodName == cb.Method.Name;
        }
        if (obj is EventDelegate ed)
        {
            if (ReferenceEquals(ed, this)) return true;
            if (mCachedCallback != null && ed.mCachedCallback != null) return mCachedCallback.Equals(ed.mCachedCallback);
            return mTarget == ed.mTarget && mMethodName == ed.mMethodName && mTarget != null;
        }
        return false;
    }

    public override int GetHashCode() { return 0; }
}
