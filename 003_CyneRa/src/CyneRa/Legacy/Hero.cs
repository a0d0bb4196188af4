/*
 * Drives a character avatar built from named attachment slots. Awake gathers twelve slot
 * transforms into partTransforms, and Clear, SetPartsVisibility, SetMaterialDepth and
 * DoVoxelExport walk that array, so they depend on Awake having run. The Animator state follows
 * in3d, which picks a fixed idle state or animationName each time the object is enabled or the
 * mode changes. Loading indicators are prefab instances under slotLoadingIndicatorParents, indexed
 * by a MeshType value minus 100. ForceToPosition teleports the avatar while its movement
 * components are briefly off, and DoVoxelExport turns the slots' contents into a voxel volume.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;
using DataModel;

namespace CyneRa.Legacy
{
    public class Hero : MonoBehaviour
    {
        //These parts will be hidden when creating a 2D Image maker, so the user only sees the clothes and not the character too
        public Transform baseModelTransform, spineTransform;
        public Transform headTransform, backTransform, rightHandTransform, leftHandTransform, baseTransform, auraTransform, hairTransform, eyeTransform, noseTransform, mouthTransform, earTransform, beardTransform;
        /// <summary>
        /// Filled only in Awake from the twelve slot fields. Reassigning those fields later, for
        /// example through SetPartReferences, does not reach this array until Awake runs again.
        /// </summary>
        private Transform[] partTransforms;
        /// <summary>
        /// Emptied by Clear; no other method here reads or writes it.
        /// </summary>
        public List<string> loadingUids = new List<string>();

        public bool usesLoadingIndicators;
        /// <summary>
        /// Indexed by (int)MeshType - 100, so a MeshType whose value is 109 uses index 9.
        /// </summary>
        public Transform[] slotLoadingIndicatorParents;

        public Coroutine[] networkPartLoadingCoroutines;

        public Animator anim;
        /// <summary>
        /// Played in 2D mode and cross-faded by UpdateAnimation. In 3D mode it is ignored but kept
        /// for the return to 2D.
        /// </summary>
        public string animationName = "idle";
        public AvatarMovement avatarMovement;
        public LookAt lookAt;
        public NavMeshAgent navMeshAgent;

        public string voiceName;

        public Color skinColour = Color.white;
        public Color hairColour = Color.white;

        public bool in3d = false;

        public virtual void Awake()
        {
            if (anim == null)
            {
                anim = GetComponent<Animator>();
            }

            if (avatarMovement == null)
            {
                avatarMovement = GetComponent<AvatarMovement>();
            }

            if (lookAt == null)
            {
                lookAt = GetComponent<LookAt>();
            }

            if (navMeshAgent == null)
            {
                navMeshAgent = GetComponent<NavMeshAgent>();
            }

            // The order here sets the order in which Clear, SetMaterialDepth and DoVoxelExport
            // visit the slots.
            partTransforms = new Transform[]{
                headTransform, backTransform, rightHandTransform, leftHandTransform, baseTransform, auraTransform,
                hairTransform, eyeTransform, noseTransform, mouthTransform, earTransform, beardTransform
            };

            networkPartLoadingCoroutines = new Coroutine[17];

            // Only an exact empty string triggers the fallback. A null voiceName is left
            // unchanged.
            if (voiceName == "")
            {
                voiceName = "VK"; 
            }
        }

        public virtual void OnEnable()
        {
           // Reapplying on every enable makes an in3d change made while inactive take effect here.
           EnableAnimation();
        }

        /// <summary>
        /// Editor setup that locates each slot by name anywhere under this transform. A name with
        /// no match leaves that field at whatever FindDeepChild returns for it.
        /// </summary>
        [UnityEngine.ContextMenu("Set part references")]
        [ExecuteInEditMode]
        /// <summary>
        /// Used for setting up new characters.
        /// </summary>
        public void SetPartReferences()
        {
            baseModelTransform = transform.FindDeepChild("Base");
            spineTransform = transform.FindDeepChild("Spine");

            headTransform = transform.FindDeepChild("headParent");
            backTransform = transform.FindDeepChild("backParent");
            rightHandTransform = transform.FindDeepChild("rightHandParent");
            leftHandTransform = transform.FindDeepChild("leftHandParent");
            baseTransform = transform.FindDeepChild("baseParent");
            auraTransform = transform.FindDeepChild("auraParent");
            hairTransform = transform.FindDeepChild("hairParent");
            eyeTransform = transform.FindDeepChild("eyeParent");
            noseTransform = transform.FindDeepChild("noseParent");
            mouthTransform = transform.FindDeepChild("mouthParent");
            earTransform = transform.FindDeepChild("earParent");
            beardTransform = transform.FindDeepChild("beardParent");

            // Of the fifteen entries, indices 11 to 13 are never assigned and stay null, so the
            // MeshType values 111 to 113 get no indicator. Index 14 holds the left hand.
            slotLoadingIndicatorParents = new Transform[15];
            slotLoadingIndicatorParents[0] = transform.FindDeepChild("hairLoadingParent");
            slotLoadingIndicatorParents[1] = transform.FindDeepChild("eyeLoadingParent");
            slotLoadingIndicatorParents[2] = transform.FindDeepChild("noseLoadingParent");
            slotLoadingIndicatorParents[3] = transform.FindDeepChild("mouthLoadingParent");
            slotLoadingIndicatorParents[4] = transform.FindDeepChild("earLoadingParent");
            slotLoadingIndicatorParents[5] = transform.FindDeepChild("beardLoadingParent");
            slotLoadingIndicatorParents[6] = transform.FindDeepChild("headLoadingParent");
            slotLoadingIndicatorParents[7] = transform.FindDeepChild("costumeLoadingParent");
            slotLoadingIndicatorParents[8] = transform.FindDeepChild("backLoadingParent");
            slotLoadingIndicatorParents[9] = transform.FindDeepChild("RhandLoadingParent");
            slotLoadingIndicatorParents[10] = transform.FindDeepChild("baseLoadingParent");
            slotLoadingIndicatorParents[14] = transform.FindDeepChild("LhandLoadingParent");
        }

        public virtual void SetIn3D(bool value)
        {
            in3d = value;
            // An inactive object is not replayed here; OnEnable applies the new flag when it
            // becomes active.
            if (gameObject.activeInHierarchy)
            {
                EnableAnimation();
       
            }
        }

        public virtual void EnableAnimation()
        {
            // The Animator parameter is set before the Play call, and 3D mode always plays the
            // Idle state whatever animationName holds.
            anim.SetBool("in3d", in3d);
            if (in3d)
            {
                anim.Play("Idle");

            }
            else
            {
                anim.Play(animationName);
            }
        }

        public virtual void LoadingPart(string uid) { }
        public virtual void PartLoaded(string uid) { }
        public virtual void FullyLoaded() { }
        public void UpdateAnimation()
        {
            // Blends from the current state over a fixed 0.25 seconds rather than a fraction of
            // the clip length.
            anim.CrossFadeInFixedTime(animationName, 0.25f);
        }

        /// <summary>
        /// Reassigns material depth to control 
        /// layers of transprency
        /// </summary>
        /// <param name="target"></param>
        public void SetMaterialDepth(int target)
        {
            foreach (var part in partTransforms)
            {
                if (part == null) continue;
                // Only MeshRenderers under each slot are touched. Reading renderer.materials gives
                // per-renderer instances, so shared material assets keep their queue.
                Renderer[] renderers = part.GetComponentsInChildren<MeshRenderer>();
                foreach (var renderer in renderers)
                {
                    foreach (var mat in renderer.materials)
                    {
                        // Queues only ever rise. With a target of 3100, a material at 3000 becomes
                        // 3100 and one at 3200 stays at 3200.
                        if (mat.renderQueue < target)
                            mat.renderQueue = target;
                    }
                }
            }
        }

        public void Clear(bool isEditorHero = false)
        {
            //Delete all children
            List<GameObject> toDelete = new List<GameObject>();

            // partTransforms is null until Awake runs, so a hero that was never activated logs an
            // error and returns unchanged.
            if (partTransforms == null)
            {
                Debug.LogError("This hero has never been active, therefore doesn't have a transforms array, therefore can't clear");
                return;
            }

            foreach (Transform slot in partTransforms)
            {
                // A missing slot is logged and skipped, and the other slots are still cleared.
                if (slot == null)
                {
                    Debug.LogError("One of the part references on " + name + " is null. Pls fix.");
                }
                else
                {
                    foreach (Transform child in slot)
                    {
                        toDelete.Add(child.gameObject);
                    }
                }
            }
            foreach (GameObject child in toDelete)
            {
                Destroy(child); // can't destroy while iterating for some reason
            }
            // Pending load ids and every indicator are dropped together with the parts.
            loadingUids.Clear();
            RemoveAllLoadingIndicators();
            //restore base mesh
            GetComponentInChildren<Renderer>(true).material.mainTexture = null;
            // The first renderer under the hero, inactive ones included, is restored as the base.
            // Its texture is cleared, it is renamed Base, it gets a HeroPart if it has none, and
            // it is repainted with one costume colour of (0, 0, 250/255).
            var r = GetComponentInChildren<Renderer>(true);
            r.name = "Base";
            var hp = r.gameObject.GetComponent<HeroPart>();
            if (hp == null)
            {
                hp = r.gameObject.AddComponent<HeroPart>();
            }
            List<Color> defaultColour = new List<Color>();
            defaultColour.Add(new Color(0, 0, 250f / 255f));
            hp.UpdateTexture(defaultColour, new List<ColorPreset>(), "costume", isEditorHero, this);

            if (anim != null)
            {
                // Plays the lowercase idle state, which differs from the Idle state
                // EnableAnimation uses in 3D.
                anim.Play("idle");
            }
            animationName = "idle";

            // The punch-scale feedback runs only for an editor hero outside the image maker.
            // Stopping earlier tweens first keeps repeated clears from stacking scale effects.
            if (SocialManager.Instance != null && !SocialManager.Instance.isImageMaker && isEditorHero)
            {
                iTween.Stop(gameObject);
                iTween.PunchScale(gameObject, iTween.Hash("amount", Vector3.one * 1.5f, "time", 1f));
            }
        }

        public void SetPartsVisibility(bool visible)
        {
            if (partTransforms == null)
            {
                Debug.LogError("This hero has never been active, therefore doesn't have a transforms array, therefore can't clear");
                return;
            }

            foreach (var slot in partTransforms)
            {
                if (slot == null)
                {
                    Debug.LogError("Part on " + name + " was null.");
                }
                else
                {
                    // Toggles the slot objects themselves, so their attached parts keep their own
                    // active state for when the slot is shown again.
                    slot.gameObject.SetActive(visible);
                }
            }
        }

        public GameObject AddLoadingIndicator(MeshType meshType)
        {
            // Returns null instead of an indicator when indicators are off, when a base mesh is
            // requested while the iso world root is active, when the slot index is past the array
            // end, or when the slot has no parent.
            if (!usesLoadingIndicators) return null;
            if (IsoWorld.Instance.isoWorldRoot.activeInHierarchy && meshType == MeshType.AVATAR_BASE) return null; // suppresses The base mesh wasn't the available size errors.
            if ((int)meshType - 100 > slotLoadingIndicatorParents.Length - 1) return null;
            if (slotLoadingIndicatorParents[(int)meshType - 100] == null) return null;
            
            // Keeps at most one indicator per slot by dropping the existing one. Destroy is
            // deferred, so the old one is hidden and detached at once.
            if (slotLoadingIndicatorParents[(int)meshType - 100].childCount > 0)
            {
                var oldIndicator = slotLoadingIndicatorParents[(int)meshType - 100].GetChild(0);
                oldIndicator.gameObject.SetActive(false);
                oldIndicator.SetParent(null);
                Destroy(oldIndicator.gameObject);
            }
            var parent = slotLoadingIndicatorParents[(int)meshType - 100];
            // The prefab comes from the HeroEditor instance and is parented directly under the
            // slot, so it follows that slot's transform.
            var indicator = Instantiate(HeroEditor.Instance.partLoadingIndicatorPrefab, parent);
            // The indicator takes the hero's layer, so it sits on the same layer as the rest of
            // the avatar.
            DesignManager.Instance.SetLayerRecursively(indicator, gameObject.layer);
            return indicator;
        }

        public void RemoveLoadingIndicator(MeshType meshType)
        {
            if (!usesLoadingIndicators) return;
            if ((int)meshType - 100 > slotLoadingIndicatorParents.Length - 1) return;
            if (slotLoadingIndicatorParents[(int)meshType - 100] == null) return;
            if (slotLoadingIndicatorParents[(int)meshType - 100].transform.childCount > 0)
            {
                // Only the first child is destroyed, and it stays active until the deferred
                // destroy runs. IsLoadingIndicatorActive can therefore still report true later in
                // the same frame.
                Destroy(slotLoadingIndicatorParents[(int)meshType - 100].GetChild(0).gameObject);
            }
        }

        public void RemoveAllLoadingIndicators()
        {
            if (!usesLoadingIndicators || slotLoadingIndicatorParents == null) return;
            foreach (var slotParent in slotLoadingIndicatorParents)
            {
                if (slotParent == null) continue;
                // Walks children from last to first. Each one is deactivated before its deferred
                // destroy, so IsLoadingIndicatorActive returns false at once.
                for (int i = slotParent.childCount - 1; i >= 0; i--)
                {
                    var toDestroy = slotParent.GetChild(i).gameObject;
                    toDestroy.SetActive(false);
                    Destroy(toDestroy);
                }
            }
        }

        public bool IsLoadingIndicatorActive(MeshType meshType)
        {
            if (!usesLoadingIndicators) return false;
            if ((int)meshType - 100 > slotLoadingIndicatorParents.Length - 1) return false;
            if (slotLoadingIndicatorParents[(int)meshType - 100] == null) return false;

            // Checks activeSelf as well as child count, so an indicator already hidden but not yet
            // destroyed counts as inactive.
            return slotLoadingIndicatorParents[(int)meshType - 100].transform.childCount > 0 && slotLoadingIndicatorParents[(int)meshType - 100].GetChild(0).gameObject.activeSelf;
        }

        public void ForceToPosition(Vector3 point)
        {
            // The previous enabled states are recorded so both components end up as they were,
            // whether or not they were on before the move.
            bool movementEnabled = avatarMovement.enabled;
            bool navEnabled = navMeshAgent.enabled;

            avatarMovement.enabled = false;
            // Both are switched off before the transform is set, so neither one drives the
            // position while it changes.
            navMeshAgent.enabled = false;
            transform.position = point;

            avatarMovement.enabled = movementEnabled;
            navMeshAgent.enabled = navEnabled;
        }

        public PicaVoxel.Volume DoVoxelExport()
        {
            VoxelExporter exporter = new VoxelExporter();
            foreach (Transform part in partTransforms)
            {
                if (part == null) continue;
                // A slot holding a ShapeCanvas exports its shapes through a separate sub-exporter
                // tied to that slot.
                ShapeCanvas shapeCanvas = part.GetComponentInChildren<ShapeCanvas>();
                if (shapeCanvas != null)
                {
                    VoxelExporter subExporter = new VoxelExporter();
                    for (int i = 0; i < shapeCanvas.ShapesInCanvas.Count; i++)
                    {
                        subExporter.AddShape(shapeCanvas.ShapesInCanvas[i]);
                    }
                    exporter.AddSubdesign(subExporter,part);
                }
                else if(part.childCount > 0)
                {
                    // Otherwise only the slot's first child is added. A slot with no canvas and no
                    // children adds nothing.
                    exporter.AddHeroPart(part.GetChild(0));
                }
            }
            // The hero itself is added after all slots.
            exporter.AddHero();

            exporter.PrintTree();
            // Voxels are built at the sizes held by the ShapeManager instance. All chunks of the
            // current frame are then updated, and the exporter is cleaned up before the volume is
            // returned.
            var myVolume = exporter.ProcessVoxels(ShapeManager.Instance.voxelSizes);
            myVolume.GetCurrentFrame().UpdateAllChunks();
            exporter.CleanUp();

            return myVolume;
        }
    }
}
