// Part of the Unity engine stand-in: Object.Instantiate. Copies a GameObject hierarchy with its components (or a
// ScriptableObject or asset), as Unity does: serialized fields are copied, references inside the copied hierarchy point
// to the copies, and the copies wake up (Awake/OnEnable) once every field is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Type[] s_Bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform) };

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? at)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is GameObject || original is Component)
            {
                var source = original is Component c ? c.gameObject : (GameObject)original;
                GameObject copy;
                Lifecycle.Suspended++;
                try
                {
                    copy = CloneTree(source, map);
                    foreach (var pair in map.ToList())
                        if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                    copy.name = source.name + "(Clone)";
                    if (parent != null) copy.transform.SetParent(parent, worldSpace);
                    if (at.HasValue) { copy.transform.position = at.Value.position; copy.transform.rotation = at.Value.rotation; }
                }
                finally { Lifecycle.Suspended--; }
                if (Lifecycle.Suspended == 0) Lifecycle.Activate(copy);
                return (Object)map[original];
            }
            var clone = (Object)New(original.GetType());
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject so) ScriptableObject.Created(so);
            return clone;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.SetActiveSilently(source.activeSelf);
            copy.layer = source.layer; copy.tag = source.tag; copy.isStatic = source.isStatic; copy.hideFlags = source.hideFlags;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rect) CopyDeclared(typeof(RectTransform), rect, copy.transform, map);
            foreach (var child in source.transform.Children.ToList())
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            foreach (var component in source.ComponentList)
            {
                if (component is Transform) continue;
                var c = (Component)New(component.GetType());
                if (c is Behaviour b) b.m_Enabled = ((Behaviour)component).m_Enabled;
                copy.Attach(c);
                map[component] = c;
            }
            return copy;
        }

        static object New(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        /// <summary>
        /// Gives the serialized fields that are still null the values Unity's deserializer gives a scene object:
        /// an empty string, an empty list or array, a new instance of a serializable class.
        /// </summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            // Filling stops below eight nested levels here, while Unity's deserializer goes down
            // to its serialization depth limit of ten.
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(object) && !s_Bases.Contains(t); t = t.BaseType)
            {
                if (t.Assembly == s_Engine) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
                    var type = f.FieldType;
                    if (!Serializable(type, null) || typeof(Object).IsAssignableFrom(type) || type.IsValueType) continue;
                    var value = f.GetValue(target);
                    if (value == null)
                    {
                        if (type == typeof(string)) value = "";
                        else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (type.GetConstructor(Type.EmptyTypes) != null) value = Activator.CreateInstance(type);
                        else continue;
                        f.SetValue(target, value);
                    }
                    if (!(value is string) && !(value is IEnumerable) && type.Assembly != s_Engine) FillDefaults(value, depth + 1);
                }
            }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyChain(from, to, map);
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static void CopyChain(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object) && !s_Bases.Contains(t); t = t.BaseType)
                CopyDeclared(t, from, to, map);
        }

        static void CopyDeclared(Type t, object from, object to, Dictionary<object, object> map)
        {
            bool engine = t.Assembly == s_Engine;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                // Only public fields and fields marked SerializeField are copied here, so a
                // private [SerializeReference] field stays unset in the copy, while Unity copies
                // it, interface and abstract types included.
                if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var value = f.GetValue(from);
                if (!engine && !Serializable(f.FieldType, value)) continue;
                f.SetValue(to, Copy(value, map));
            }
        }

        /// <summary>Whether Unity would serialize a field of this type (and so copy it).</summary>
        static bool Serializable(Type type, object value)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsValueType) return true;
            if (type.IsArray) return type.GetArrayRank() == 1 && Serializable(type.GetElementType(), null);
            // A list or array of lists or arrays, such as List<List<int>> or int[][], passes here
            // and is copied, while Unity does not serialize nested containers.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0], null);
            if (type.Assembly == typeof(object).Assembly || (type.Namespace ?? "").StartsWith("System")) return false;
            return type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract;
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null string or serializable class field stays null in the copy here, while
                // Unity's Instantiate gives an empty string or a new instance, since its
                // serializer keeps no null for them.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return value;
            }
            var type = value.GetType();
            if (type.IsValueType)
            {
                // A serializable struct of the scripts' own: its references into the copied hierarchy point to the copies too
                // (the value is a boxed copy of its own).
                if (type.IsPrimitive || type.IsEnum || type.Assembly == s_Engine || !type.IsSerializable || type.Assembly.GetName().Name.StartsWith("System")) return value;
                CopyChain(value, value, map);
                return value;
            }
            // One plain class object held by two fields is copied once and shared by both copies
            // here, while Unity, without [SerializeReference], gives each field its own copy.
            if (map.TryGetValue(value, out var seen)) return seen;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in list) copy.Add(Copy(item, map));
                return copy;
            }
            if (!type.IsSerializable || type.Assembly.GetName().Name.StartsWith("System")) return value;
            var clone = New(type);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
