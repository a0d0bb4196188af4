/*
 * Gives the object's renderer, found directly or via its particle system, a private copy of its
 * shared material with the chosen render queue, and destroys that copy with the object.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class SetRenderQueue : MonoBehaviour
    {
        public int renderQueue = 3000;

        private Material mMat;

        void Start()
        {
            Renderer r = GetComponent<Renderer>();

            if (r == null)
            {
                ParticleSystem p = GetComponent<ParticleSystem>();

                if (p != null)
                {
                    r = p.GetComponent<Renderer>();
                }
            }

            if (r != null)
            {
                // Copying keeps the queue change off other renderers sharing the material.
                mMat = new Material(r.sharedMaterial);
                mMat.renderQueue = renderQueue;
                r.material = mMat;
            }
        }

        void OnDestroy()
        {
            if (mMat != null) Destroy(mMat);
        }
    }
}
