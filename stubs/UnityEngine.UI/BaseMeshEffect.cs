// Stand-in for UnityEngine.UI.BaseMeshEffect (Unity UI): a component that changes the mesh of the Graphic on its object (ModifyMesh; there is no mesh rebuild pass).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
