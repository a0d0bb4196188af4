/*
 * Component on a spawned effect that reports its lifetime back to the request that created it. The
 * handler passes the request in through SetData; Start raises onParticleStart and OnDestroy raises
 * onParticleComplete, each with the request id and this GameObject. It can also copy its own scale
 * onto its direct children.
 */
using Custom.Editor;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    public class PlanetParticleUnit : MonoBehaviour, IParticleUnit
    {
        [Header("Settings")]
        [SerializeField] private bool _applyScaleToChild;

        [InspectorReadOnly][SerializeField] private ParticleGenerateRequest _requestData;

        private void Start()
        {
            if (this._requestData != null)
                this._requestData.onParticleStart?.Invoke(this._requestData.requestId, base.gameObject);

            if (this._applyScaleToChild)
                this.ApplyParentScaleToChild();
        }

        private void OnDestroy()
        {
            if (this._requestData != null)
                this._requestData.onParticleComplete?.Invoke(this._requestData.requestId, base.gameObject);
        }

        public void ApplyParentScaleToChild()
        {
            if (base.transform.childCount == 0)
                return;

            for (int i = 0; i < base.transform.childCount; i++)
            {
                // Each direct child takes the parent's local scale as its own, so the two
                // compound: a parent at 2 gives a child at 2 local and 4 in world space.
                base.transform.GetChild(i).localScale = base.transform.localScale;
            }
        }

        public void SetData(object data)
        {
            // Any other type is ignored and the previous request is kept.
            if (data is not ParticleGenerateRequest)
                return;

            this._requestData = data as ParticleGenerateRequest;
        }
    }
}
