// Stand-in for Shapes.ImmediateModeShapeDrawer (Shapes asset): the base of components that draw in immediate mode per camera; no camera renders here, so DrawShapes is not called.
using UnityEngine;

namespace Shapes
{
    public abstract class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public virtual void DrawShapes(Camera cam) { }
    }
}
