/*
 * How a loaded model is split: not at all, by object, or by material.
 */
namespace Dummiesman
{
    public enum SplitMode
    {
        None,
        Object,
        Material
    }
}
