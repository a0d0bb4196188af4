// Stand-in for UnityEngine.Rendering.PostProcessing.ParameterOverride (Post Processing Stack v2): a setting's value and whether it overrides the default; rendering is inert.
namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() { }
        public ParameterOverride(T value) { this.value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }
}
