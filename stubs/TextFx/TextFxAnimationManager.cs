// Stand-in for TextFx.TextFxAnimationManager (TextFx): plays the letter animations of a TextFx label; inert, it only notes that one was asked for.
namespace TextFx
{
    public class TextFxAnimationManager
    {
        public bool Playing { get; private set; }

        public void PlayAnimation(float delayOverride = 0f, int animationIndex = 0)
        {
            Playing = true;
        }
    }
}
