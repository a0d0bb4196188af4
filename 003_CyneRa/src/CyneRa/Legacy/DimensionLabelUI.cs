/*
 * A scene UI element that adds one inspector-set widget reference.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace CyneRa.Legacy
{
    public class DimensionLabelUI : SceneUIBase
    {
        public UIWidget squashDetection;
    }
}
