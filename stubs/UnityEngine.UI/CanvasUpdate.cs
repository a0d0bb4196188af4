// Stand-in for UnityEngine.UI.CanvasUpdate (Unity UI): the canvas rebuild stages.
namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }
}
