// Stand-in for TextFx.TextFxNGUI (TextFx): an NGUI label whose letters animate; keeps the text set, the animation is inert.
namespace TextFx
{
    public class TextFxNGUI : UILabel
    {
        public string textBeforeFixes = "";

        TextFxAnimationManager m_AnimationManager;

        public TextFxAnimationManager AnimationManager => m_AnimationManager ?? (m_AnimationManager = new TextFxAnimationManager());

        public void SetText(string newText)
        {
            textBeforeFixes = newText ?? "";
            text = newText;
        }
    }
}
