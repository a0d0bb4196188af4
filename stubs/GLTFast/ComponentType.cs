// Stand-in for GLTFast.Export.ComponentType (glTFast): which scene components are exported.
namespace GLTFast.Export
{
    [System.Flags]
    public enum ComponentType { None = 0, Mesh = 1, Camera = 2, Light = 4, All = ~0 }
}
