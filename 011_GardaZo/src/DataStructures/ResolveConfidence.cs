/*
 * Ordered from Unresolved (0) to Exact (4); BevelProcessor rejects only Unresolved handles.
 */
namespace GardaZo.DataStructures
{
    public enum ResolveConfidence
    {
        Unresolved = 0,

        Low = 1,

        Medium = 2,

        High = 3,

        Exact = 4
    }
}
