using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;
using Tests.LegacyEditor;

namespace Tests.LegacyOther
{
    /// <summary>J56: a note is pinned in a design: a note shape with a world-space bubble that follows it and keeps its text.</summary>
    public class NoteTests
    {
        [Fact]
        public void ANoteIsAddedWithABubbleThatFollowsItAndKeepsItsText()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            EditorScenes.AddCube(new Vector3(10, 0, 0));
            EditorScenes.Cube(AnnotationsManager.Instance.noteMeshUid);

            AnnotationsManager.Instance.AddAnnotation();
            EngineLoop.Frames(30);

            var note = AnnotationsManager.Instance.GetCurrentAnnotationViewShapes().Single();
            Assert.NotNull(note.noteShape);
            var bubble = note.noteShape.uIWorldNote;
            Assert.Same(note, bubble.viewShape);
            Assert.Equal(SocialManager.Instance.m_sUsername, note.dataModelShape.modelBase.username);
            // The first note colour (kept as 8-bit colour in the design).
            Assert.Equal((Color32)AnnotationsManager.Instance.annotationColours[0], (Color32)note.GetColour());

            note.transform.position = new Vector3(5, 7, 9);
            bubble.UpdatePosition();
            Assert.Equal(new Vector3(5, 7, 9), bubble.transform.position);

            bubble.SetNoteText("  Look at the wheels ");
            bubble.UpdateNoteText();
            Assert.Equal("Look at the wheels", note.dataModelShape.modelBase.text);
            Assert.Contains(design.shapeList, s => s.modelBase.text == "Look at the wheels");
            Assert.True(string.IsNullOrEmpty(EditorScenes.Report()), EditorScenes.Report());
        }
    }
}
