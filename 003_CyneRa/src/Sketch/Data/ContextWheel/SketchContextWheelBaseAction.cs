/*
 * Base for sketch wheel actions that adds an overridable delete hook, which is empty here.
 */
using Custom.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    public class SketchContextWheelBaseAction : GenericContextWheelAction
    {
        protected virtual void DeleteSelectedObject(Object targetObject)
        {
        }
    }
}
