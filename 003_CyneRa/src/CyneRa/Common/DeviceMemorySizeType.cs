/*
 * Memory size buckets, declared smallest first so their numeric values rise with memory size.
 */
namespace CyneRa.Common
{
    public enum DeviceMemorySizeType
    {
        BelowOrEqual_1GB,
        BelowOrEqual_2GB,
        BelowOrEqual_4GB,
        BelowOrEqual_6GB,
        BelowOrEqual_8GB,
        BelowOrEqual_16GB,
        Above_16GB,
    }
}
