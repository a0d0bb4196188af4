/*
 * Which label component to drive: none, Unity Text or TextMeshPro.
 */
namespace Doozy.Engine.UI
{
    public enum TargetLabel { None, Text, TextMeshPro }
}
