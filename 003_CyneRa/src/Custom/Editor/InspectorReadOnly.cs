using UnityEngine;

namespace Custom.Editor
{
    /// <summary>
    /// Shows a serialized field in the inspector without letting it be edited.
    /// </summary>
    public class InspectorReadOnly : PropertyAttribute
    {
    }
}
