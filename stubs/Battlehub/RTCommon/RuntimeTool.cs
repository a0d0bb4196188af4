// Stand-in for Battlehub.RTCommon.RuntimeTool (Battlehub Runtime Editor): the transform tools.
namespace Battlehub.RTCommon
{
    public enum RuntimeTool { None, Move, Rotate, Scale, View, Rect, Custom }
}
