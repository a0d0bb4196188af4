/*
 * Recolours a portal's particle effects and starts them, with a separate effect for activation.
 */
using UnityEngine;
namespace CyneRa.Legacy {
	public class Portal : MonoBehaviour {

		public ParticleSystem[] particleSystems;

		public Renderer[] particleRenderers;

		public ParticleSystem activationParticle;

		public ParticleSystem[] allParticleSystems;
		/// <summary>
		/// Sets the start colour for particleSystems, and the trail colours where trails are
		/// enabled, and tints each particleRenderers material. It then plays every system in
		/// allParticleSystems, which need not be the same set.
		/// </summary>
		public void SetColourAndActivate (Color colour) {
			for (int i = 0; i < particleSystems.Length; i++) {
				ParticleSystem ps = particleSystems [i];
				var psMain = ps.main;
				psMain.startColor = new ParticleSystem.MinMaxGradient (colour);
				var trails = ps.trails;
				if (trails.enabled) {
					trails.colorOverLifetime = new ParticleSystem.MinMaxGradient (colour);
					trails.colorOverTrail = new ParticleSystem.MinMaxGradient (colour);
				}
			}

			if (particleRenderers.Length > 0) {
				for (int i = 0; i < particleRenderers.Length; i++) {
					Renderer thisRenderer = particleRenderers [i];
					thisRenderer.material.color = colour;
				}
			}

			for (int i = 0; i < allParticleSystems.Length; i++) {
				ParticleSystem ps = allParticleSystems [i];
				ps.Play ();
			}
		}

		public void Activate () {
			activationParticle.Play ();
		}
		
		
	}
}
