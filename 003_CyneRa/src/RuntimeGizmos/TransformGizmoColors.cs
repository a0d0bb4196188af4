/*
 * Holds the colors for transform gizmo handles as a ScriptableObject asset that can be created
 * from the Unity asset menu. It keeps base, hover and selected colors for each axis, an All set,
 * and generic selected and hover colors. GetHoverColor and GetSelectedColor return the X, Y or Z
 * variant for an axis and fall back to the All variant for any other Axis value.
 */
using UnityEngine;

namespace RuntimeGizmos
{
    [CreateAssetMenu(menuName = "CyneRa/Sketch/TransformGizmoColors", fileName = "TransformGizmoColors")]
    public class TransformGizmoColors : ScriptableObject
    {
        /// <summary>
        /// [field: SerializeField] serializes each auto-property's backing field, so the colors
        /// show in the Inspector and are saved in the asset. The initializers are only the values a
        /// newly created asset starts with, since saved values replace them on load.
        /// </summary>
        [field: SerializeField]
        public Color XColorBase { get; private set; } = new Color(0.937f, 0.215f, 0.258f, 0.8f);

        [field: SerializeField]
        public Color YColorBase { get; private set; } = new Color(0.509f, 0.737f, 0.000f, 0.8f);

        [field: SerializeField]
        public Color ZColorBase { get; private set; } = new Color(0.172f, 0.654f, 0.874f, 0.8f);

        [field: SerializeField]
        public Color AllColorBase { get; private set; } = new Color(0.700f, 0.700f, 0.700f, 0.8f);

        /// <summary>
        /// Neither this nor HoverColor is returned by GetSelectedColor or GetHoverColor.
        /// </summary>
        [field: SerializeField]
        public Color SelectedColor { get; private set; } = new Color(0.000f, 0.105f, 0.349f, 1f);

        [field: SerializeField]
        public Color HoverColor { get; private set; } = new Color(0.011f, 0.223f, 0.717f, 0.7f);

        [field: SerializeField]
        public Color XHoverColor { get; private set; } = new Color(0.703f, 0.161f, 0.194f, 1f);

        [field: SerializeField]
        public Color XSelectedColor { get; private set; } = new Color(0.515f, 0.118f, 0.142f, 1f);

        [field: SerializeField]
        public Color YHoverColor { get; private set; } = new Color(0.382f, 0.553f, 0.000f, 1f);

        [field: SerializeField]
        public Color YSelectedColor { get; private set; } = new Color(0.280f, 0.405f, 0.000f, 1f);
        
        [field: SerializeField]
        public Color ZHoverColor { get; private set; } = new Color(0.129f, 0.491f, 0.656f, 1f);

        [field: SerializeField]
        public Color ZSelectedColor { get; private set; } = new Color(0.095f, 0.360f, 0.481f, 1f);
        
        [field: SerializeField]
        public Color AllHoverColor { get; private set; } = new Color(0.525f, 0.525f, 0.525f, 1f);

        [field: SerializeField]
        public Color AllSelectedColor { get; private set; } = new Color(0.385f, 0.385f, 0.385f, 1f);

        public Color GetHoverColor(Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return XHoverColor;
                case Axis.Y: return YHoverColor;
                case Axis.Z: return ZHoverColor;
                default: return AllHoverColor;
            }
        }

        /// <summary>
        /// No branch returns a base color, so a selected axis never yields XColorBase or the other
        /// base colors.
        /// </summary>
        public Color GetSelectedColor(Axis axis)
        {
            switch (axis)
            {
                case Axis.X: return XSelectedColor;
                case Axis.Y: return YSelectedColor;
                case Axis.Z: return ZSelectedColor;
                default: return AllSelectedColor;
            }
        }
    }
}
