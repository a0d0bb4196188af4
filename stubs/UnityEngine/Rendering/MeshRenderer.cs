// Stand-in for UnityEngine.MeshRenderer (Unity engine): its bounds come from the MeshFilter's mesh on the same object.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return base.bounds;
                return WorldBoundsOf(filter.sharedMesh.bounds);
            }
        }
    }
}
