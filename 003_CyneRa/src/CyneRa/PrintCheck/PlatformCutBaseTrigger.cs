/*
 * Keeps the owner's OverlayDictionary in step with the ViewShape objects inside this trigger:
 * entering adds the shape's MeshRenderer under its shape ID, leaving removes it, and disabling
 * clears the dictionary.
 */
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.PrintCheck
{
    public class PlatformCutBaseTrigger : MonoBehaviour
    {
        public EditorPlatformHandler owner;
        public MeshFilter m_MeshFilter;

        private MeshRenderer _cutMeshRenderer;

        /// <summary>
        /// Looked up on the mesh filter's object at first read and cached afterwards.
        /// </summary>
        public MeshRenderer CutMeshRenderer
        {
            get
            {
                if (_cutMeshRenderer == null)
                {
                    _cutMeshRenderer = m_MeshFilter.GetComponent<MeshRenderer>();
                }

                return _cutMeshRenderer;
            }
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (other != null)
            {
                var viewShape = other.gameObject.GetComponent<ViewShape>();
                // The ContainsKey check keeps the first renderer for a repeated ID, since
                // Dictionary.Add throws on a duplicate key.
                if (viewShape && !owner.OverlayDictionary.ContainsKey(viewShape.dataModelShape.modelBase.shapeID))
                {
                    owner.OverlayDictionary.Add(viewShape.dataModelShape.modelBase.shapeID, other.gameObject.GetComponent<MeshRenderer>());
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other != null)
            {
                var viewShape = other.gameObject.GetComponent<ViewShape>();
                if (viewShape && owner.OverlayDictionary.ContainsKey(viewShape.dataModelShape.modelBase.shapeID))
                {
                    owner.OverlayDictionary.Remove(viewShape.dataModelShape.modelBase.shapeID);
                }
            }
        }

        private void OnDisable()
        {
            // Clears every entry in the owner's dictionary, not only those this trigger added.
            owner.OverlayDictionary.Clear();
        }
    }
}
