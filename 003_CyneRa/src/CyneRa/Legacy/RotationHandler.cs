/*
 * Shows or hides the rotation handle objects grouped per axis in rotationHandleAxis. SetAllAxis
 * sets every group at once and records the result in IsHandlerVisible. SetSelectedAxisTo shows one
 * axis while giving all others the opposite state, and it hides ShapeManager's rotate icon.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class RotationHandler : MonoBehaviour
    {
        public RotationHandleDictionary rotationHandleAxis;

        public bool IsHandlerVisible { get; private set; }
        public void SetAllAxis(bool to)
        {
            foreach (var axis in rotationHandleAxis)
            {
                if (axis.Value != null)
                {
                    foreach (var gameObj in axis.Value.gameobjects)
                    {
                        gameObj.SetActive(to);
                    }
                }
            }

            IsHandlerVisible = to;
        }

        /// <summary>
        /// IsHandlerVisible is not updated here, so it keeps the value from the last SetAllAxis
        /// call. With to true, the chosen axis is switched on and every other axis off; with to
        /// false, the chosen axis is switched off and the rest on.
        /// </summary>
        public void SetSelectedAxisTo(bool to, RotationHandlerType aixs)
        {
            if (ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon] != null)
            {
                ShapeManager.Instance.cachedShapeUIs[ShapeUIType.RotateIcon].SetActive(false);
            }

            foreach (var axis in rotationHandleAxis)
            {
                if (axis.Value != null)
                {
                    if (axis.Key == aixs)
                    {
                        foreach (var gameObj in axis.Value.gameobjects)
                        {
                            gameObj.SetActive(to);
                        }
                    }
                    else
                    {
                        foreach (var gameObj in axis.Value.gameobjects)
                        {
                            gameObj.SetActive(!to);
                        }
                    }
                }
            }
        }
    }
}
