using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// What a scene file gives every serialized field a builder leaves unset: strings are "", lists and arrays empty,
    /// serializable classes a fresh instance, lists of panels or widgets three
    /// of them, and each reference to a GameObject, Transform or component an object of
    /// its own under the component's object, named after the field (no art). A plain GameObject (a panel, an
    /// indicator) starts hidden, as the code shows it when needed. A reference to one of the project's own components
    /// is the one already in the loaded scenes, or else (down to <c>depth</c> levels) a new one filled the same way. A selectable
    /// button's group root stays empty: a button in no group has none (UIButtonSelectable.cs:55), a builder sets a group's.
    /// </summary>
    public static class SceneReferences
    {
        static readonly Assembly s_Stubs = typeof(GameObject).Assembly;
        const int ListLength = 3;

        public static void Fill(Component target, int depth = 1, params string[] skip)
        {
            if (target == null) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null && t.Assembly != s_Stubs; t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (Array.IndexOf(skip, field.Name) >= 0 || field.Name == "selectableButtonRoot" || !IsSerialized(field)) continue;
                    var current = field.GetValue(target);
                    if (current != null && !(current is UnityEngine.Object o && o == null)) continue;
                    var value = Make(field.FieldType, field.Name, target.transform, depth);
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        static object Make(Type type, string name, Transform parent, int depth)
        {
            if (type == typeof(string)) return "";
            if (type == typeof(GameObject)) { var panel = Child(name, parent); panel.SetActive(false); return panel; }
            if (type == typeof(Transform)) return Child(name, parent).transform;
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.IsGenericTypeDefinition) return null;
                if (IsWidget(type))
                {
                    var widget = Child(name, parent).AddComponent(type);
                    // An input field shows its text in a label of its own.
                    if (widget is UIInput input) input.label = Child("Label", widget.transform).AddComponent<UILabel>();
                    // What NGUI clicks on: inputs and buttons carry a collider.
                    if ((widget is UIInput || widget is UIButton) && widget.GetComponent<BoxCollider>() == null) widget.gameObject.AddComponent<BoxCollider>();
                    return widget;
                }
                var existing = UnityEngine.Object.FindObjectOfType(type);
                if (existing != null) return existing;
                if (depth <= 0) return null;
                var own = Child(name, parent).AddComponent(type);
                Fill(own, depth - 1);
                return own;
            }
            if (type.IsArray || (type.IsGenericType && typeof(IList).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null))
            {
                // Lists of panels and widgets (the login screen's large and small layouts, a row of dividers) get three.
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                bool placeholders = element == typeof(GameObject) || element == typeof(Transform) || (typeof(Component).IsAssignableFrom(element) && !element.IsAbstract && IsWidget(element));
                var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(element));
                for (int i = 0; placeholders && i < ListLength; i++) list.Add(Make(element, name + i, parent, 0));
                if (!type.IsArray) { var result = (IList)Activator.CreateInstance(type); foreach (var item in list) result.Add(item); return result; }
                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>Engine and UI components, and the project's own kinds of them (a button that extends NGUI's UIButton,
        /// the project's own drop-down list): each reference gets one of its own.</summary>
        static bool IsWidget(Type type)
        {
            if (type.FullName == "CyneRa.Legacy.UIPopupListEx") return true;
            var t = type;
            while (t.Assembly != s_Stubs) t = t.BaseType;
            return t == type || (t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component));
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
