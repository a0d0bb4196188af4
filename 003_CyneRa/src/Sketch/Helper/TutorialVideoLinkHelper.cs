/*
 * Maps tool keys to tutorial video addresses. The constants give each tool a key string, grouped
 * into 2D tools, miscellaneous tools and 3D tools. TutorialLinks pairs each key with one video
 * address, so callers look up a video by passing one of these constants.
 */
using System.Collections.Generic;

namespace Sketch.Helper
{
    public static class TutorialVideoLinkHelper
    {
        #region Tutorial Link Key Values

        /// <summary>
        /// Each value is the constant's name without the Key_ prefix. The 2D and 3D Move and Scale
        /// tools differ only by their 2DTool_ and 3DTool_ prefixes, which keeps their keys
        /// distinct.
        /// </summary>
        public const string Key_2DTool_Move = "2DTool_Move";
        public const string Key_2DTool_Line = "2DTool_Line";
        public const string Key_2DTool_Circle = "2DTool_Circle";
        public const string Key_2DTool_Rectangle = "2DTool_Rectangle";
        public const string Key_2DTool_Polygon = "2DTool_Polygon";
        public const string Key_2DTool_Spline = "2DTool_Spline";
        public const string Key_2DTool_Scale = "2DTool_Scale";

        /// <summary>
        /// Nine miscellaneous keys. Undo and Redo are separate keys but map to the same video,
        /// while ZoomIn and ZoomOut map to different ones.
        /// </summary>
        public const string Key_MiscTool_Snap = "MiscTool_Snap";
        public const string Key_MiscTool_Objects = "MiscTool_Objects";
        public const string Key_MiscTool_Redo = "MiscTool_Redo";
        public const string Key_MiscTool_ZoomIn = "MiscTool_ZoomIn";
        public const string Key_MiscTool_ZoomOut = "MiscTool_ZoomOut";
        public const string Key_MiscTool_Clear = "MiscTool_Clear";
        public const string Key_MiscTool_SketchBtn = "MiscTool_SketchBtn";
        public const string Key_MiscTool_Undo = "MiscTool_Undo";
        public const string Key_MiscTool_Visibility = "MiscTool_Visibility";

        /// <summary>
        /// Fourteen 3D tool keys, including Move and Scale, which share their names with the 2D
        /// tools above.
        /// </summary>
        public const string Key_3DTool_Rotate = "3DTool_Rotate";
        public const string Key_3DTool_Scale = "3DTool_Scale";
        public const string Key_3DTool_Move = "3DTool_Move";
        public const string Key_3DTool_Extrude = "3DTool_Extrude";
        public const string Key_3DTool_Boolean = "3DTool_Boolean";
        public const string Key_3DTool_Color = "3DTool_Color";
        public const string Key_3DTool_Bevel = "3DTool_Bevel";
        public const string Key_3DTool_Text = "3DTool_Text";
        public const string Key_3DTool_PrimitiveShape = "3DTool_PrimitiveShape";
        public const string Key_3DTool_Group = "3DTool_Group";
        public const string Key_3DTool_Magnet = "3DTool_Magnet";
        public const string Key_3DTool_Alignment = "3DTool_Alignment";
        public const string Key_3DTool_Clone = "3DTool_Clone";
        public const string Key_3DTool_Pattern = "3DTool_Pattern";

        #endregion

        /// <summary>
        /// Filled during type initialization with thirty entries, one for each constant. The
        /// collection initializer calls Add, so a repeated key would throw when the class is
        /// initialized. Keys use the default case-sensitive ordinal string comparison, so the exact
        /// constant text is needed. The indexer throws KeyNotFoundException for a key with no
        /// entry, while TryGetValue returns false instead. The dictionary can be changed at run
        /// time through this public field.
        /// </summary>
        public static Dictionary<string, string> TutorialLinks = new Dictionary<string, string>
        {
            {Key_2DTool_Move, "https://tutorials.example/assets/videos/advanced/530_Move2DToolTutorial.mp4"},
            {Key_2DTool_Line, "https://tutorials.example/assets/videos/advanced/530_LineToolTutorial.mp4"},
            {Key_2DTool_Circle, "https://tutorials.example/assets/videos/advanced/530_CircleToolTutorial.mp4"},
            {Key_2DTool_Rectangle, "https://tutorials.example/assets/videos/advanced/530_RectangleToolTutorial.mp4"},
            {Key_2DTool_Polygon, "https://tutorials.example/assets/videos/advanced/530_PolygonToolTutorial.mp4"},
            {Key_2DTool_Spline, "https://tutorials.example/assets/videos/advanced/530_SplineToolTutorial.mp4"},
            {Key_2DTool_Scale, "https://tutorials.example/assets/videos/advanced/530_Scale2DToolTutorial.mp4"},

            {Key_MiscTool_Snap, "https://tutorials.example/assets/videos/advanced/530_SnapToolTutorial.mp4"},
            {Key_MiscTool_Objects, "https://tutorials.example/assets/videos/advanced/530_ObjectToolTutorial.mp4"},
            {Key_MiscTool_Redo, "https://tutorials.example/assets/videos/advanced/530_UndoRedoToolTutorial.mp4"},
            {Key_MiscTool_ZoomIn, "https://tutorials.example/assets/videos/advanced/530_ZoomToolTutorial.mp4"},
            {Key_MiscTool_ZoomOut, "https://tutorials.example/assets/videos/advanced/530_Zoom2DToolTutorial.mp4"},
            {Key_MiscTool_Clear, "https://tutorials.example/assets/videos/advanced/530_ClearToolTutorial.mp4"},
            {Key_MiscTool_SketchBtn, "https://tutorials.example/assets/videos/advanced/DrawToolTutorial.mp4"},
            {Key_MiscTool_Undo, "https://tutorials.example/assets/videos/advanced/530_UndoRedoToolTutorial.mp4"},
            {Key_MiscTool_Visibility, "https://tutorials.example/assets/videos/advanced/530_VisibilityButtonTutorial.mp4"},

            {Key_3DTool_Rotate, "https://tutorials.example/assets/videos/advanced/530_RotateToolTutorial.mp4"},
            {Key_3DTool_Scale, "https://tutorials.example/assets/videos/advanced/530_ScaleToolTutorial.mp4"},
            {Key_3DTool_Move, "https://tutorials.example/assets/videos/advanced/530_MoveToolTutorial.mp4"},
            {Key_3DTool_Extrude, "https://tutorials.example/assets/videos/advanced/530_ExtrudeToolTutorial.mp4"},
            {Key_3DTool_Boolean, "https://tutorials.example/assets/videos/advanced/530_BooleanToolTutorial.mp4"},
            {Key_3DTool_Color, "https://tutorials.example/assets/videos/advanced/530_ColorToolTutorial.mp4"},
            {Key_3DTool_Bevel, "https://tutorials.example/assets/videos/advanced/530_BevelToolTutorial.mp4"},
            {Key_3DTool_Text, "https://tutorials.example/assets/videos/advanced/530_TextToolTutorial.mp4"},
            {Key_3DTool_PrimitiveShape, "https://tutorials.example/assets/videos/advanced/530_AddPrimitiveShapeToolTutorial.mp4"},
            {Key_3DTool_Group, "https://tutorials.example/assets/videos/advanced/530_GroupToolTutorial.mp4"},
            {Key_3DTool_Magnet, "https://tutorials.example/assets/videos/advanced/530_MagnetToolTutorial.mp4"},
            {Key_3DTool_Alignment, "https://tutorials.example/assets/videos/advanced/530_AlignmentToolTutorial.mp4"},
            {Key_3DTool_Clone, "https://tutorials.example/assets/videos/advanced/530_CloneToolTutorial.mp4"},
            {Key_3DTool_Pattern, "https://tutorials.example/assets/videos/advanced/530_PatternToolTutorial.mp4"},
        };
    }
}
