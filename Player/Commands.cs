using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>The input lines the Player reads: each is handed to the stand-in Input and UI.</summary>
    public static class Commands
    {
        public const float Quit = -1f;

        static readonly System.Collections.Generic.Dictionary<KeyCode, float> s_HeldUntil = new System.Collections.Generic.Dictionary<KeyCode, float>();

        /// <summary>Runs one line; returns the seconds to wait before the next, or Quit.</summary>
        public static float Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0f;
            switch (parts[0])
            {
                case "quit":
                    return Quit;
                case "wait":
                    return parts.Length > 1 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 0f;
                case "key":
                    if (parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key)) Input.PressKey(key);
                    else Console.WriteLine("[Player] unknown key: " + line);
                    return 0f;
                case "click":
                    Click(parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "");
                    return 0f;
                case "type":
                    if (parts.Length > 1) Type(parts[1], parts.Length > 2 ? parts[2] : "");
                    return 0f;
                case "show":
                    Console.Write(parts.Length > 1 ? ShowTransform(string.Join(" ", parts.Skip(1))) : Show());
                    return 0f;
                case "gui":
                    // One OnGUI pass, which clicks the button drawn with that text, or types the rest of the line into the text
                    // field drawn as "{its text}" (the FishNet demo's debug console).
                    var named = line.Trim().Substring(3).Trim();
                    int field = named.StartsWith("{") ? (named + " ").IndexOf("} ") + 1 : 0;
                    GUI.Press = field > 0 ? named.Substring(0, field) : named;
                    GUI.Typed = field > 0 ? named.Substring(field).Trim() : null;
                    EngineLoop.DrawGUI();
                    if (GUI.Press != null) Console.WriteLine("[Player] no OnGUI " + (field > 0 ? "text field " : "button ") + GUI.Press);
                    GUI.Press = null;
                    return 0f;
                case "pick":
                    if (parts.Length > 2) Pick(parts[1], parts[2]);
                    return 0f;
                case "mouse":
                    if (parts.Length > 2 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
                        && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
                        Input.SetMousePosition(new Vector3(x, y, 0f));
                    else Console.WriteLine("[Player] mouse needs X Y: " + line);
                    return 0f;
                case "down":
                case "up":
                    Input.SetMouseButton(parts.Length > 1 && int.TryParse(parts[1], out var button) ? button : 0, parts[0] == "down");
                    return 0f;
                case "scroll":
                    if (parts.Length > 1 && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var delta)) Input.SetMouseScroll(new Vector2(0f, delta));
                    return 0f;
                case "hold":
                    if (parts.Length > 2 && Enum.TryParse(parts[1], true, out KeyCode held) && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
                    {
                        Input.SetKey(held, true);
                        s_HeldUntil[held] = Time.time + seconds;
                    }
                    else Console.WriteLine("[Player] hold needs KEY SECONDS: " + line);
                    return 0f;
                case "file":
                    Crosstales.FB.FileBrowser.NextSelectedPath = line.Trim().Substring(4).Trim();
                    // A picture given this way is also what the camera sees next (the QR scanner reads it).
                    WebCamTexture.NextPicture = Crosstales.FB.FileBrowser.NextSelectedPath;
                    return 0f;
            }
            Console.WriteLine("[Player] unknown command: " + line);
            return 0f;
        }

        /// <summary>Before each frame: releases the keys held with "hold" whose time has passed.</summary>
        public static void Tick()
        {
            foreach (var key in s_HeldUntil.Where(h => Time.time >= h.Value).Select(h => h.Key).ToList())
            {
                Input.SetKey(key, false);
                s_HeldUntil.Remove(key);
            }
        }

        /// <summary>The active object at a path of names from a scene root ("Canvas/Panel/Button"), none under a canvas that is off (drawn and clicked nowhere).</summary>
        public static GameObject FindPath(string path)
        {
            var names = path.Trim('/').Split('/');
            string rootName = Nth(names[0], out int nth);
            for (int i = 0; i < SceneManager.sceneCount; i++)
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    if (root.name != rootName || !root.activeInHierarchy || --nth > 0) continue;
                    var t = names.Length == 1 ? root.transform : names.Any(n => n.Contains('#')) ? Below(root.transform, names.Skip(1)) : root.transform.Find(string.Join("/", names.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy && t.GetComponentsInParent<Canvas>(true).All(c => c.enabled)) return t.gameObject;
                    if (rootName != names[0]) return null; // "Name#2" is that root alone
                }
            return null;
        }

        /// <summary>The active object below a transform by names, where "Name#2" is the second child of that name (copies of one prefab share a name).</summary>
        static Transform Below(Transform t, IEnumerable<string> names)
        {
            foreach (var segment in names)
            {
                string name = Nth(segment, out int nth);
                t = t.Cast<Transform>().Where(c => c.name == name && c.gameObject.activeSelf).Skip(nth - 1).FirstOrDefault();
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>The name of a path's segment, and which of the objects of that name it means ("Name#2": the second; else the first).</summary>
        static string Nth(string segment, out int nth)
        {
            int hash = segment.LastIndexOf('#');
            if (hash > 0 && int.TryParse(segment.Substring(hash + 1), out nth)) return segment.Substring(0, hash);
            nth = 1;
            return segment;
        }

        /// <summary>A pointer click on the object, handled by the nearest handler up its parents, as Unity's event system does.</summary>
        public static void Click(string path)
        {
            var go = FindPath(path);
            if (go == null) { Console.WriteLine("[Player] nothing active at " + path); return; }
            var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, clickCount = 1, position = Input.mousePosition };
            for (var t = go.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<IPointerClickHandler>();
                if (handlers.Length == 0) continue;
                foreach (var h in handlers) h.OnPointerClick(data);
                return;
            }
            // A collider that is off is not hit by the pointer's raycast (MEButton turns it off in a state that takes no click).
            var collider = go.GetComponent<Collider>();
            if (collider != null && !collider.enabled) { Console.WriteLine("[Player] nothing at " + path + " takes a click: its collider is off"); return; }
            // NGUI: UICamera presses, releases and clicks the object under the pointer (a UIButton runs its onClick delegates).
            if (Handles(go, "OnClick") || Handles(go, "OnPress", typeof(bool)))
            {
                // A camera whose UICamera is off sends its widgets no events.
                var camera = go.GetComponentInParent<UICamera>(true);
                if (camera != null && !camera.enabled) { Console.WriteLine("[Player] nothing at " + path + " takes a click: its camera's events are off"); return; }
                try { UICamera.Click(go); }
                catch (Exception e) { Debug.LogException(e); } // as UICamera's event loop does: logged, the frame goes on
                return;
            }
            // A collider's own mouse handler, which Unity sends to the object whose collider is under the pressed pointer.
            if (go.GetComponent<Collider>() != null && Handles(go, "OnMouseDown"))
            {
                go.SendMessage("OnMouseDown");
                return;
            }
            Console.WriteLine("[Player] nothing at " + path + " takes a click");
        }

        /// <summary>Whether a script on the object has the message method, public or not, as SendMessage finds it.</summary>
        static bool Handles(GameObject go, string message, params System.Type[] parameters) =>
            go.GetComponents<MonoBehaviour>().Any(c => c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null) != null);

        /// <summary>Chooses an item of a drop-down list (NGUI popup list, UI or TextMesh Pro dropdown) by its text, as a user picking it.</summary>
        public static void Pick(string path, string item)
        {
            var go = FindPath(path);
            foreach (var list in go == null ? new Component[0] : go.GetComponents<Component>())
            {
                var type = list.GetType();
                if (type.GetField("items")?.GetValue(list) is System.Collections.Generic.List<string> items && type.GetProperty("value")?.PropertyType == typeof(string))
                {
                    if (items.Contains(item)) { type.GetProperty("value").SetValue(list, item); return; }
                }
                else if (type.GetProperty("options")?.GetValue(list) is System.Collections.IList options && type.GetProperty("value")?.PropertyType == typeof(int))
                {
                    int index = options.Cast<object>().ToList().FindIndex(o => (string)o.GetType().GetField("text")?.GetValue(o) == item || (string)o.GetType().GetProperty("text")?.GetValue(o) == item);
                    if (index >= 0) { type.GetProperty("value").SetValue(list, index); return; }
                }
                else continue;
                Console.WriteLine("[Player] no item " + item + " in " + path);
                return;
            }
            Console.WriteLine("[Player] no drop-down list at " + path);
        }

        /// <summary>Types text into an input field: it is selected, its text set, and the edit ended (onEndEdit, onSubmit); or a number into a slider or knob.</summary>
        public static void Type(string path, string text)
        {
            var go = FindPath(path);
            // NGUI: the input is selected (UICamera's selected object), its value typed (onChange) and submitted with Return
            // (onSubmit). An input whose selection handler takes the focus away again gets no keys, nor a disabled one (NGUI reads
            // the keys in its Update).
            var input = go == null ? null : go.GetComponent<UIInput>();
            if (input != null)
            {
                if (!input.enabled) { Console.WriteLine("[Player] " + path + " is disabled: nothing typed"); return; }
                UICamera.selectedObject = go;
                input.isSelected = UICamera.selectedObject == go;
                if (!input.isSelected) { Console.WriteLine("[Player] " + path + " did not keep the focus"); return; }
                input.value = text;
                input.Submit();
                input.isSelected = false;
                if (UICamera.selectedObject == go) UICamera.selectedObject = null;
                return;
            }
            // A slider: its handle pressed, moved to the value typed (its change event raised) and released.
            var slider = go == null ? null : go.GetComponent<UnityEngine.UI.Slider>();
            if (slider != null)
            {
                if (!float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)) { Console.WriteLine("[Player] a slider takes a number: " + path); return; }
                var pointer = new PointerEventData(EventSystem.current);
                slider.OnPointerDown(pointer);
                slider.value = value;
                slider.OnPointerUp(pointer);
                return;
            }
            // A knob (UI Extensions): turned to the value typed (0 to 1), its change event raised.
            var knob = go == null ? null : go.GetComponent<UnityEngine.UI.Extensions.UI_Knob>();
            if (knob != null)
            {
                if (float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)) knob.SetKnobValue(value);
                else Console.WriteLine("[Player] a knob takes a number: " + path);
                return;
            }
            // An NGUI slider: its thumb dragged to the value (0 to 1): its onChange runs (UIProgressBar.current set to it) while it is dragged, then its drag's end.
            var nguiSlider = go == null ? null : go.GetComponent<UISlider>();
            if (nguiSlider != null)
            {
                if (float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value)) nguiSlider.DragTo(value);
                else Console.WriteLine("[Player] a slider takes a number: " + path);
                return;
            }
            var field = go == null ? null : go.GetComponents<Component>().FirstOrDefault(c => c.GetType().GetProperty("text") != null && c.GetType().GetMethod("ActivateInputField") != null);
            if (field == null) { Console.WriteLine("[Player] no input field at " + path); return; }
            var type = field.GetType();
            type.GetMethod("ActivateInputField").Invoke(field, null);
            type.GetProperty("text").SetValue(field, text);
            var deactivate = type.GetMethods().FirstOrDefault(m => m.Name == "DeactivateInputField");
            deactivate?.Invoke(field, deactivate.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
            var submit = type.GetField("onSubmit")?.GetValue(field);
            submit?.GetType().GetMethod("Invoke")?.Invoke(submit, new object[] { text });
        }

        /// <summary>The active objects of the loaded scenes (none under a canvas that is off), with the text their labels hold, and the labels one OnGUI pass draws.</summary>
        public static string Show()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                sb.AppendLine("scene " + scene.name);
                foreach (var root in scene.GetRootGameObjects()) Show(root.transform, 1, sb);
            }
            var drawn = EngineLoop.DrawGUI();
            if (drawn.Count > 0) sb.AppendLine("gui");
            foreach (var label in drawn) sb.AppendLine("  " + label.TrimEnd().Replace(Environment.NewLine, Environment.NewLine + "  "));
            return sb.ToString();
        }

        /// <summary>The world position, rotation (Euler angles) and scale of the active object at a path; its mesh's triangles, size and centre; its UI graphic's
        /// colour, or else its renderer's material colour.</summary>
        public static string ShowTransform(string path)
        {
            var go = FindPath(path);
            if (go == null) return "[Player] nothing active at " + path + Environment.NewLine;
            var t = go.transform;
            var mesh = go.GetComponent<MeshFilter>()?.sharedMesh;
            return path + " position " + Format(t.position) + " rotation " + Format(t.eulerAngles) + " scale " + Format(t.lossyScale)
                   + (mesh != null ? " mesh " + mesh.triangles.Length / 3 + " triangles, size " + Format(mesh.bounds.size) + " about " + Format(t.TransformPoint(mesh.bounds.center)) : "")
                   + (go.GetComponent<UnityEngine.UI.Graphic>() is UnityEngine.UI.Graphic graphic ? " colour " + Format((Vector4)graphic.color)
                      : go.GetComponent<Renderer>()?.sharedMaterial is Material material ? " colour " + Format((Vector4)material.color) : "") + Environment.NewLine;
        }

        static string Format(Vector3 v) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);

        static string Format(Vector4 v) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", v.x, v.y, v.z, v.w);

        static void Show(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf || t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return;
            sb.Append(new string(' ', depth * 2)).Append(t.name);
            foreach (var c in t.GetComponents<Component>())
            {
                var text = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                if (text != null && text.PropertyType == typeof(string) && text.GetIndexParameters().Length == 0)
                    sb.Append(" \"").Append(text.GetValue(c)).Append('"');
            }
            sb.AppendLine();
            foreach (Transform child in t) Show(child, depth + 1, sb);
        }
    }
}
