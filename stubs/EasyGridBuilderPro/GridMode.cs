// Stand-in for LorleVia.EasyGridBuilderPro.GridMode (Easy Grid Builder Pro): what a grid builder is doing.
namespace LorleVia.EasyGridBuilderPro
{
    public enum GridMode { None, BuildMode, DestructMode }
}
