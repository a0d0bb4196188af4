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
            TrySet(note, "editTextButton", ThemedButton("EditTextButton", prefab.transform, "default", "done"));
            TrySet(note, "backFaces", new GameObject[0]);
            TrySet(note, "editButtons", new GameObject[0]);
            SceneReferences.Fill(note, 1);

            TrySet(notes, "uiWorldNotePrefab", prefab);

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
                foreach (var button in new[] { "addNoteButton", "presentButton", "stopButton", "presentNextButton", "presentPreviousButton" })
                    TrySet(panel, button, ThemedButton(button, panel.transform, "default", "play", "pause", "disabled"));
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
