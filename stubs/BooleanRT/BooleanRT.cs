// Stand-in for BooleanRT (Boolean RT runtime CSG asset): ExecuteNow performs its type (union, intersection, subtraction of
// obj2 from obj1) on the two objects' meshes with the shared mesh boolean (stubs/MeshBoolean), in world space, and puts
// the result into obj1's mesh filter as a new mesh in obj1's space.
using UnityEngine;

public class BooleanRT : MonoBehaviour
{
    public BooleanRTLib.BooleanType type;
    public Transform obj1;
    public Transform obj2;

    public void ExecuteNow()
    {
        if (obj1 == null || obj2 == null) return;
        var f1 = obj1.GetComponent<MeshFilter>();
        var f2 = obj2.GetComponent<MeshFilter>();
        if (f1 == null || f2 == null || f1.sharedMesh == null || f2.sharedMesh == null) return;
        var operation = type == BooleanRTLib.BooleanType.Union ? MeshBoolean.Operation.Union
            : type == BooleanRTLib.BooleanType.Intersection ? MeshBoolean.Operation.Intersection : MeshBoolean.Operation.Difference;
        // In obj1's space: obj2's mesh brought there.
        var result = MeshBoolean.Perform(MeshBoolean.Mesh.Of(f1.sharedMesh, Matrix4x4.identity), MeshBoolean.Mesh.Of(f2.sharedMesh, obj1.worldToLocalMatrix * obj2.localToWorldMatrix), operation);
        var vertices = new Vector3[result.VertexCount];
        for (int i = 0; i < vertices.Length; i++)
            vertices[i] = new Vector3((float)result.Positions[3 * i], (float)result.Positions[3 * i + 1], (float)result.Positions[3 * i + 2]);
        var mesh = new Mesh();
        mesh.indexFormat = vertices.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
        mesh.vertices = vertices;
        mesh.triangles = result.Triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        f1.sharedMesh = mesh;
    }
}
