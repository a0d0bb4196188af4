// Stand-in for BooleanRT (Boolean RT runtime CSG asset): ExecuteNow puts the result into obj1's mesh. Union joins obj2's
// mesh into obj1's (exact for solids that do not overlap; overlapping parts are kept, not cut away). Other kinds leave obj1 as it is.
using UnityEngine;

public class BooleanRT : MonoBehaviour
{
    public BooleanRTLib.BooleanType type;
    public Transform obj1;
    public Transform obj2;

    public void ExecuteNow()
    {
        if (obj1 == null || obj2 == null || type != BooleanRTLib.BooleanType.Union) return;
        var f1 = obj1.GetComponent<MeshFilter>();
        var f2 = obj2.GetComponent<MeshFilter>();
        if (f1 == null || f2 == null || f1.sharedMesh == null || f2.sharedMesh == null) return;
        var result = new Mesh();
        result.CombineMeshes(new[]
        {
            new CombineInstance { mesh = f1.sharedMesh, transform = Matrix4x4.identity },
            new CombineInstance { mesh = f2.sharedMesh, transform = obj1.worldToLocalMatrix * obj2.localToWorldMatrix }
        });
        f1.sharedMesh = result;
    }
}
