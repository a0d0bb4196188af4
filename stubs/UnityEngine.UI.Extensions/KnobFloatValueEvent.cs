// Stand-in for UnityEngine.UI.Extensions.KnobFloatValueEvent (Unity UI Extensions): the knob's change event, with its value.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [Serializable]
    public class KnobFloatValueEvent : UnityEvent<float> { }
}
