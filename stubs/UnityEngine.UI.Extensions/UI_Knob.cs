// Stand-in for UnityEngine.UI.Extensions.UI_Knob (Unity UI Extensions): a turning knob keeping its 0..1 value.
namespace UnityEngine.UI.Extensions
{
    public class UI_Knob : Selectable
    {
        public float KnobValue { get; private set; }

        public void SetKnobValue(float value, int loops = 0, bool notify = true)
        {
            KnobValue = value;
        }
    }
}
