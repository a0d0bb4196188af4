/*
 * View behavior kinds; Unknown is the zero default value.
 */
namespace Doozy.Engine.UI
{
    public enum UIViewBehaviorType { Unknown, Show, Hide, Loop }
}
