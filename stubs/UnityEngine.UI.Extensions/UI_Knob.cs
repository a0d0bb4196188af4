// Stand-in for UnityEngine.UI.Extensions.UI_Knob (Unity UI Extensions): a turning knob keeping its 0..1 value; a value set
// (turned by the user, or by code asking to notify) raises its change event with the value and its whole turns.
namespace UnityEngine.UI.Extensions
{
    public class UI_Knob : Selectable
    {
        public KnobFloatValueEvent OnValueChanged = new KnobFloatValueEvent();

        public float KnobValue { get; private set; }

        public void SetKnobValue(float value, int loops = 0, bool notify = true)
        {
            KnobValue = value;
            if (notify) OnValueChanged.Invoke(value + loops);
        }
    }
}
