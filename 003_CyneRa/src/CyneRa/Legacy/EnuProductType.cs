/*
 * Product types numbered 0 to 11 explicitly. MultiPart3D follows NoProduct = 11 and so takes 12
 * implicitly; adding a member before it would shift that number.
 */
namespace CyneRa.Legacy { 
    public enum EnuProductType: int
    {
        SnapshotImage = 0,
        STLFile       = 1,
        ImportedMesh  = 2,
        GeneratorManager = 3,
        BabylonScene = 4,
        BabylonMesh = 5,
        BabylonMeshFromDesign = 6,
        STLTest       = 7,
        Glb           = 8,
        Obj           = 9,
        ConnectedComponent = 10,
        NoProduct = 11,
        // Values the callers use that were missing:
        MultiPart3D
    }
}
