// Stand-in for Battlehub.RTCommon.RPType (Battlehub Runtime Editor): render pipelines.
namespace Battlehub.RTCommon
{
    public enum RPType { Unknown, Standard, URP, HDRP }
}
