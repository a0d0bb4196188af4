/*
 * Drives a maze zombie that waits until its forward ray sees the hero, then walks along voxel
 * terrain, turns at walls and other zombies, dies on lava voxels and catches the hero on contact.
 * Its MazeMaker is fetched once in Awake, and Update does nothing while the zombie is inactive,
 * stopped, after a catch, or during the countdown. Reset restores the starting pose, and Stop
 * freezes the zombie until the next Reset.
 */
using DarkTonic.MasterAudio;
using PicaVoxel;
using UnityEngine;
namespace CyneRa.Legacy {
	public class Zombie : MonoBehaviour {
		
		public float senseDistance = 10;
		public float speedAssist = 0.1f;
		public float collisionRadius = 0.25f;
		public float fallSpeed = 1;
		public float flipDistance = 0.25f;
		
		public GameObject model;
		public GameObject exclamation;
		public GameObject directionIndicator;
		
		public LayerMask senselayerMask;

		public GameObject lavaDeathParticle;
		
		MazeMaker _mazeMaker;
		
		Animator _anim;
		
		bool _engaged = false;
		Quaternion _rot;
		bool _grounded;
		bool _flipped = false;
		bool _gotHim = false;
		bool _stopped = false;
		bool _isActive = false;
		
		void Awake () {
			_anim = GetComponentInChildren<Animator>();
			_mazeMaker = GameMaker.Instance.ActiveGame as MazeMaker;
			_rot = model.transform.localRotation;
		}
		
		/// <summary>
		/// Centre of the contact sphere, half a unit behind the model along world back; the gizmo
		/// draws the same sphere.
		/// </summary>
		Vector3 SpherePos {
			get {
				return model.transform.position + (Vector3.back * 0.5f);
			}
		}
		
		void Update() {
			if (_isActive && model.activeSelf && !_gotHim && !_stopped && _mazeMaker != null && !_mazeMaker.isCountdownActive) {

				// A model past z 8 is hidden, which also halts Update through the activeSelf
				// check.
				if (model.transform.position.z > 8) {
					model.SetActive(false);
					return;
				}

				Collider[] colls = Physics.OverlapSphere(SpherePos, collisionRadius, senselayerMask);
				for (int i = 0; i < colls.Length; i++) {
					Collider c = colls[i];
					// Hero contact notifies whichever game type is active, then Stop and _gotHim
					// keep this zombie idle until Reset.
					if (c.CompareTag("Hero")) {
						if (GameMaker.Instance.ActiveGame != null) {
							if (GameMaker.Instance.ActiveGame is MazeMaker) {
								(GameMaker.Instance.ActiveGame as MazeMaker).mazeAvatar.HitByZombie ();
							}
							else if (GameMaker.Instance.ActiveGame is GameKit) {
								(GameMaker.Instance.ActiveGame as GameKit).mazeAvatar.HitByZombie ();
							}
							
							Stop();
							_anim.Play("scared");
							GameMaker.Instance.ActiveGame.cameraLocked = true;
							_gotHim = true;
							return;
						}
					}
					else if (_engaged && (c.transform.root != transform) && c.CompareTag ("Zombie")) {
						Flip(true);
						Zombie otherZombie = c.transform.root.GetComponent<Zombie> ();
						if (otherZombie._engaged) {
							otherZombie.Flip(true);
						}
						else {
							otherZombie.SawHero ();
						}
					}
					else if (_engaged && c.CompareTag("Portal")) {
						MazeMaker mazeMaker = GameMaker.Instance.ActiveGame as MazeMaker;
						// The portal collider's name must be an integer index, or int.Parse
						// throws.
						int idx = int.Parse (c.transform.name);
						mazeMaker.PortalHeroFromIdx (idx, model.transform, model.transform.forward.normalized);
					}
				}
				
				if (_engaged == false) {
					RaycastHit hitInfo;
					bool casting = Physics.Raycast(new Ray(transform.position, transform.forward), out hitInfo , senseDistance, senselayerMask);
					if (casting && hitInfo.collider.CompareTag("Hero")) {
						SawHero();
					}
				}
				else {
					
					// Two voxel samples are taken: one just ahead along world forward for the
					// ground, and one half a unit back and 0.45 along the model's facing for a
					// wall. Data 0 counts as empty.
					Voxel? belowVox = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(model.transform.position + Vector3.forward * .05f);
					
					Voxel? sideVox = Singleton<World>.Instance.modifyTerrain.voxelObject.GetCurrentFrame().GetVoxelAtWorldPosition(model.transform.position + (Vector3.back * 0.5f) + (model.transform.forward * 0.45f));
					
					_grounded = (belowVox.HasValue && belowVox.Value.data != 0);
					
					_anim.SetBool("Grounded", _grounded);
					
					if (_grounded) {
						// A value of 252 under or beside the model spawns lavaDeathParticle and
						// hides the model; any other solid side voxel turns it back without a
						// shift.
						if (belowVox.Value.data == 252) {
							Instantiate(lavaDeathParticle, model.transform.position, lavaDeathParticle.transform.rotation);
							model.SetActive(false);
						}
						else if (sideVox.HasValue && sideVox.Value.data != 0) {
							if (sideVox.Value.data == 252) {
								Instantiate(lavaDeathParticle, model.transform.position, lavaDeathParticle.transform.rotation);
								model.SetActive(false);
							}
							else {
								Flip(false);
							}
						}
						
						// Movement follows the root transform's forward, reversed while flipped,
						// so the model's own rotation does not set the direction.
						Vector3 f = _flipped ? -transform.forward : transform.forward;
						
						model.transform.Translate(f * speedAssist * Time.deltaTime, Space.World);
					}
					else {
						model.transform.Translate(-transform.up * fallSpeed * Time.deltaTime, Space.World);
					}
				}
			}
		}
		
		/// <summary>
		/// Turns the model 180 degrees about its local z and toggles the walking direction; shift
		/// nudges it flipDistance along the new direction.
		/// </summary>
		public void Flip (bool shift) {
			
			model.transform.Rotate(Vector3.forward, 180, Space.Self);
			_flipped = !_flipped;
			if (shift) {
				Vector3 shiftDir = _flipped ? -transform.forward : transform.forward;
				model.transform.Translate(shiftDir * flipDistance, Space.World);
			}
		}

		public void SetActiveState(bool isActive) {
			_isActive = isActive;
			// The direction indicator shows only while the zombie is inactive.
			directionIndicator.SetActive(!isActive);
		}
		
		void SawHero() {
			// Stores the rotation at the moment of sighting; Reset restores it, so a zombie reset
			// before ever seeing the hero gets the rotation it had at Awake.
			_rot = model.transform.localRotation;
			
			// The exclamation pops from zero to full scale in 0.35 s and is hidden after 1 s.
			exclamation.transform.localScale = Vector3.zero;
			
			exclamation.SetActive(true);
			iTween.ScaleTo(exclamation, iTween.Hash("scale", Vector3.one, "time", 0.35f, "easetype", "easeOutBounce"));
			
			Invoke("DisableExclamation", 1);
			MasterAudio.PlaySound("ZombieWake");
			
			_anim.Play("walk");
			_engaged = true;
		}
		
		void DisableExclamation () {
			iTween.Stop(exclamation);
			exclamation.SetActive(false);
		}
		
		public void Reset () {
			// A pending hide is cancelled and run at once, so the exclamation is off whatever its
			// timing.
			CancelInvoke("DisableExclamation");
			DisableExclamation();
			
			_engaged = false;
			_flipped = false;
			_gotHim = false;
			_stopped = false;
			
			_anim.Play("Idle");
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = _rot;
			
			model.SetActive(true);
		}
		
		public void Stop () {
			
			CancelInvoke("DisableExclamation");
			DisableExclamation();
			
			_stopped = true;
			_engaged = false;
			_anim.Play("Idle");
		}
		
		void OnDrawGizmosSelected () {
			Color col = Gizmos.color;
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(SpherePos, collisionRadius);
			Gizmos.color = col;
		}
	}
}
