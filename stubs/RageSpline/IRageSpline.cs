// Stand-in for IRageSpline (RageSpline): the spline component's interface.
using UnityEngine;

/// <summary>
/// Lists the spline members used: points and control handles in local and world space, point
/// editing, fill and outline styles, and mesh data with refresh.
/// </summary>
public interface IRageSpline
{
    RageCurve spline { get; set; }
    Vector3[] rageMeshVerts { get; }
    int[] rageMeshTris { get; }
    int[] rageMeshTrisWeldedVerts { get; }
    Vector2[] rageMeshUVs { get; }
    float extrudeDepth { get; }
    Transform transform { get; }

    int GetPointCount();
    Vector3 GetPosition(int index);
    Vector3 GetPositionWorldSpace(int index);
    Vector3 GetInControlPosition(int index);
    Vector3 GetOutControlPosition(int index);
    Vector3 GetInControlPositionWorldSpace(int index);
    Vector3 GetOutControlPositionWorldSpace(int index);
    void SetPointWorldSpace(int index, Vector3 position);
    void SetInControlPositionWorldSpace(int index, Vector3 position);
    void SetOutControlPositionWorldSpace(int index, Vector3 position);
    void AddPoint(int index, Vector3 position);
    void AddPoint(int index, Vector3 position, Vector3 outControl);
    void AddPoint(int index, Vector3 position, Vector3 inControl, Vector3 outControl, float width, bool natural);
    void RemovePoint(int index);
    void ClearPoints();
    bool GetNatural(int index);
    void SetNatural(int index, bool natural, bool refresh);
    RageSpline.Fill GetFill();
    void SetFill(RageSpline.Fill fill);
    RageSpline.Outline GetOutline();
    void SetOutline(RageSpline.Outline outline);
    Color GetFillColor1();
    int GetVertexCount();
    void SetVertexCount(int count);
    void SetExtrustionDepth(float depth);
    void RefreshMesh();
    void RefreshMeshInEditor();
    void DestroyPhysicsChildren();
    void DestroyMesh();
}
