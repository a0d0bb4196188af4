// Stand-in for Doozy.Engine.UI.UIViewStartBehavior (Doozy UI): what a view does when the scene starts.
namespace Doozy.Engine.UI
{
    public enum UIViewStartBehavior { DoNothing, Hide, PlayShowAnimation }
}
