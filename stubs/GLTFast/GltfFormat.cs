// Stand-in for GLTFast.GltfFormat (glTFast): the file kind written, JSON (.gltf) or binary (.glb).
namespace GLTFast
{
    public enum GltfFormat { Json = 0, Binary = 1 }
}
