// Stand-in for Battlehub.RTCommon.RenderPipelineInfo (Battlehub Runtime Editor): the render pipeline in use (the built-in one).
namespace Battlehub.RTCommon
{
    public static class RenderPipelineInfo
    {
        public static RPType Type { get; set; } = RPType.Standard;
    }
}
