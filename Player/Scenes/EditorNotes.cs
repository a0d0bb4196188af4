using System.Linq;
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The notes of the legacy editor scene (AnnotationsManager): the world-space note prefab a note shape gets (a
    /// canvas with its bubble, labels, typewriter, input field and buttons), and the note colours.
    /// </summary>
    public static class EditorNotes
    {
        public static void Build(Transform held)
        {
            var notesType = Find("CyneRa.Legacy.AnnotationsManager");
            var noteType = Find("CyneRa.Legacy.UIWorldNote");
            var notes = notesType != null ? (Component)Object.FindObjectOfType(notesType) : null;
            if (notes == null || noteType == null) return;

            var prefab = MakeUI("UIWorldNote", held);
            prefab.AddComponent<Canvas>();
            var typewriter = MakeUI("NoteText", prefab.transform);
            typewriter.AddComponent<TMPro.TextMeshProUGUI>();
            var note = prefab.AddComponent(noteType);
            TrySet(note, "canvas", prefab.GetComponent<Canvas>());
            TrySet(note, "noteLabel", typewriter.GetComponent<TMPro.TextMeshProUGUI>());
            TrySet(note, "typewriter", typewriter.AddComponent<Febucci.UI.TextAnimatorPlayer>());
            var input = MakeUI("NoteInput", prefab.transform).AddComponent<TMPro.TMP_InputField>();
            input.textComponent = MakeUI("Text", input.transform).AddComponent<TMPro.TextMeshProUGUI>();
            TrySet(note, "noteInput", input);
            TrySet(note, "faceCameraButton", ThemedButton("FaceCameraButton", prefab.transform, "default", "faceCamera"));
            TrySet(note, "editTextButton", ThemedButton("EditTextButton", prefab.transform, "edit", "done"));
            TrySet(note, "backFaces", new GameObject[0]);
            // The note's record and delete buttons.
            foreach (var (field, name) in new[] { ("recAudioButton", "RecAudioButton"), ("deleteButton", "DeleteButton") })
            {
                var button = MakeUI(name, prefab.transform);
                button.AddComponent<UnityEngine.UI.Button>();
                TrySet(note, field, button);
            }
            // Its edit buttons, which the note shows as its design may be edited (NoteShape.UpdateEditableState: all of them to its
            // maker, the record to a school user alone, the delete alone on another's note, none while presenting) and hides in a replay.
            TrySet(note, "editButtons", new[] { "faceCameraButton", "editTextButton", "recAudioButton", "deleteButton" }.Select(field => Get(note, field) is Component c ? c.gameObject : (GameObject)Get(note, field)).ToArray());
            SceneReferences.Fill(note, 1);
            // What the prefab's buttons and text field call (kept with each copy of the note): edit, record, face the
            // camera, delete; typing shows the text on the note, the end of the edit keeps it in the design.
            foreach (var (button, method) in new[] { ("editTextButton", "EditButtonPressed"), ("recAudioButton", "ToggleRecordingAudio"),
                                                     ("faceCameraButton", "ToggleFaceCamera"), ("deleteButton", "DeleteNote") })
            {
                var target = Get(note, button);
                var go = target is Component c ? c.gameObject : target as GameObject;
                go?.GetComponent<UnityEngine.UI.Button>()?.onClick.AddPersistentListener(note, method);
            }
            input.onValueChanged.AddPersistentListener(note, "UpdateNoteLabel");
            input.onEndEdit.AddPersistentListener(note, "UpdateNoteText");

            TrySet(notes, "uiWorldNotePrefab", prefab);
            // A note's recording plays through the home scene camera's audio source.
            var splash = Find("CyneRa.Legacy.ReferenceManagerSplash")?.GetField("Instance")?.GetValue(null) as Component;
            var homeCamera = splash != null ? Get(splash, "home3DSceneCamera") as Camera : null;
            if (homeCamera != null && homeCamera.GetComponent<AudioSource>() == null) homeCamera.gameObject.AddComponent<AudioSource>();

            // The home scene's presentation panel lists the notes (one row each) and presents them in turn.
            var startType = Find("CyneRa.Legacy.ReferenceManagerStart");
            var start = startType?.GetField("Instance")?.GetValue(null) as Component;
            var panel = start != null ? Get(start, "presentationPanel") as Component : null;
            var rowType = Find("CyneRa.Legacy.UINote");
            if (panel != null && rowType != null)
            {
                var row = MakeUI("UINote", held);
                var rowNote = row.AddComponent(rowType);
                var rowInput = MakeUI("NoteInput", row.transform).AddComponent<TMPro.TMP_InputField>();
                rowInput.textComponent = MakeUI("Text", rowInput.transform).AddComponent<TMPro.TextMeshProUGUI>();
                TrySet(rowNote, "noteInput", rowInput);
                TrySet(rowNote, "fleshImage", MakeUI("Flesh", row.transform).AddComponent<UnityEngine.UI.Image>());
                SceneReferences.Fill(rowNote, 1);
                TrySet(panel, "uiNotePrefab", row);
                TrySet(panel, "listParent", MakeUI("NotesList", panel.transform).transform);
                // Its buttons: add a note (the notes' manager), present the notes in turn, stop, next and previous.
                foreach (var (button, target, method) in new[] { ("addNoteButton", notes, "AddAnnotation"), ("presentButton", panel, "PresentDesign"),
                                                                 ("stopButton", panel, "StopPresentationPressed"), ("presentNextButton", panel, "NextButtonPressed"),
                                                                 ("presentPreviousButton", panel, "PreviousButtonPressed") })
                {
                    var themed = ThemedButton(button, panel.transform, "enabled", "disabled", "play", "pause");
                    TrySet(panel, button, themed);
                    themed?.GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(target, method);
                }
                // Its magnet button: notes snap to the shape picked next, while the editor's message popup says so.
                MakeUI("MagnetButton", panel.transform).AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(panel, "ShowMagnetUI");
                // Doozy's view of the presentation panel: hidden until the game event ShowPresentation shows it.
                panel.gameObject.SetActive(false);
                foreach (var (name, show) in new[] { ("ShowPresentation", true), ("HidePresentation", false) })
                {
                    var listener = notes.gameObject.AddComponent<Doozy.Engine.GameEventListener>();
                    listener.GameEvent = name;
                    listener.Event.AddListener(() => panel.gameObject.SetActive(show));
                }
            }
            TrySet(notes, "annotationColours", new[] { new Color(1f, 0.85f, 0.3f), new Color(1f, 0.55f, 0.7f), new Color(0.45f, 0.85f, 1f) });
        }

        /// <summary>A button with its colour themes (MEButtonUGUI), each theme a look with nothing of its own to switch.</summary>
        internal static Component ThemedButton(string name, Transform parent, params string[] themes)
        {
            var buttonType = Find("CyneRa.Legacy.MEButtonUGUI");
            if (buttonType == null) return null;
            var go = MakeUI(name, parent);
            go.AddComponent<UnityEngine.UI.Button>();
            var button = go.AddComponent(buttonType);
            var themeType = buttonType.GetNestedType("ColourTheme");
            var imageColourType = buttonType.GetNestedType("ImageColour");
            var array = System.Array.CreateInstance(themeType, themes.Length);
            for (int i = 0; i < themes.Length; i++)
            {
                var theme = System.Activator.CreateInstance(themeType);
                themeType.GetField("name").SetValue(theme, themes[i]);
                themeType.GetField("imageColours").SetValue(theme, System.Array.CreateInstance(imageColourType, 0));
                themeType.GetField("enableObjects").SetValue(theme, new GameObject[0]);
                themeType.GetField("interactable").SetValue(theme, true);
                array.SetValue(theme, i);
            }
            TrySet(button, "colourThemes", array);
            return button;
        }
    }
}
