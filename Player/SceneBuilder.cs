using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// What a scene file would hold: objects, their components and the values of their serialized fields.
    /// Components are named by their full type name, so a scene still builds while a class is out of the build
    /// (the missing part is reported and left out).
    /// </summary>
    public static class SceneBuilder
    {
        static readonly Assembly s_App = Assembly.Load("App");

        public static Type Find(string typeName)
        {
            return s_App.GetType(typeName) ?? typeof(UnityEngine.Object).Assembly.GetType(typeName);
        }

        public static GameObject Make(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static GameObject MakeUI(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

        public static Component Add(GameObject go, string typeName)
        {
            var type = Find(typeName);
            if (type == null)
            {
                Console.WriteLine("[Player] " + typeName + " is not in the build; " + go.name + " goes without it.");
                return null;
            }
            return go.AddComponent(type);
        }

        /// <summary>An NGUI button (with the collider NGUI clicks on) whose click runs the target's method, as the scene wires it.</summary>
        public static GameObject Button(string name, Transform parent, Component target, string method, bool active = true, Type type = null)
        {
            var go = MakeUI(name, parent, active);
            go.AddComponent<BoxCollider>();
            var button = (UIButton)go.AddComponent(type ?? typeof(UIButton));
            if (target != null) button.onClick.Add(new EventDelegate((MonoBehaviour)target, method));
            return go;
        }

        /// <summary>An NGUI camera of 2D widgets as NGUI sets one up: orthographic, the screen's height two units (its UI root scales
        /// pixels to that), the widgets between its clip planes; it draws the layer named.</summary>
        public static Camera UIView(Camera camera, string layer)
        {
            camera.orthographic = true;
            camera.orthographicSize = 1f;
            camera.nearClipPlane = -10f;
            camera.farClipPlane = 10f;
            camera.cullingMask = LayerMask.GetMask(layer);
            return camera;
        }

        /// <summary>An NGUI input with its label; its edits and Return run the target's methods.</summary>
        public static UIInput MakeInput(string name, Transform parent, Component target, string onChange, string onSubmit)
        {
            var go = MakeUI(name, parent);
            go.AddComponent<BoxCollider>();
            var input = go.AddComponent<UIInput>();
            input.label = MakeUI("Label", go.transform).AddComponent<UILabel>();
            if (target != null && onChange != null)
            {
                var change = new EventDelegate((MonoBehaviour)target, onChange);
                if (change.parameters.Length > 0) { change.parameters[0].obj = input; change.parameters[0].field = "value"; }
                input.onChange.Add(change);
            }
            if (target != null && onSubmit != null) input.onSubmit.Add(new EventDelegate((MonoBehaviour)target, onSubmit));
            return input;
        }

        /// <summary>Sets a serialized field (or property) by name, as Unity's deserializer does.</summary>
        public static T Set<T>(T target, string member, object value)
        {
            if (target == null) return target;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var field = t.GetField(member, flags);
                if (field != null) { field.SetValue(target, Convert(value, field.FieldType)); return target; }
                var prop = t.GetProperty(member, flags);
                if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(value, prop.PropertyType)); return target; }
            }
            throw new MissingMemberException(target.GetType().FullName, member);
        }

        /// <summary>Sets a field when the class has it (the scene keeps going without a member a class lacks).</summary>
        public static void TrySet(Component target, string member, object value)
        {
            if (target == null) return;
            try { Set(target, member, value); }
            catch (MissingMemberException) { Console.WriteLine("[Player] " + target.GetType().Name + "." + member + " is not in the build."); }
        }

        public static object Get(object target, string member)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var field = t.GetField(member, flags);
                if (field != null) return field.GetValue(target);
                var prop = t.GetProperty(member, flags);
                if (prop != null) return prop.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().FullName, member);
        }

        /// <summary>Turns a list of values into the field's list or array type.</summary>
        static object Convert(object value, Type type)
        {
            if (value is System.Collections.IEnumerable items && !(value is string) && !type.IsInstanceOfType(value))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault();
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(element));
                foreach (var item in items) list.Add(item);
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            return value;
        }

        /// <summary>
        /// The palette (Colours) under that object, if it holds one: each of its colours named as one of the app's brand
        /// colours (MEColors: lime, sunny, warm red, …) takes that colour.
        /// </summary>
        public static void Palette(GameObject holder)
        {
            var colours = holder.GetComponentInChildren(Find("CyneRa.Legacy.Colours"), true);
            if (colours == null) return;
            foreach (var field in colours.GetType().GetFields())
                if (field.FieldType == typeof(Color) && Enum.TryParse(field.Name, true, out CyneRa.Settings.MEColors.EnuMEColors colour))
                    field.SetValue(colours, CyneRa.Settings.MEColors.GetColor(colour));
        }

        /// <summary>A ScriptableObject asset with its field values.</summary>
        public static ScriptableObject Asset(string typeName, string name, params (string member, object value)[] values)
        {
            var type = Find(typeName);
            if (type == null)
            {
                Console.WriteLine("[Player] " + typeName + " is not in the build; asset " + name + " left out.");
                return null;
            }
            var asset = ScriptableObject.CreateInstance(type);
            asset.name = name;
            foreach (var (member, value) in values) Set(asset, member, value);
            return asset;
        }
    }
}
