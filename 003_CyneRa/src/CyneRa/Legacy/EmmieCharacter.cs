/*
 * Static controls for one on-screen character; each Awake stores itself in Instance, so the last
 * one to wake wins. Leave and FlyIn move it through a UITweener on the same object. They also
 * change how often its EnableObject fires background actions. Leave clears willBeOnScreen;
 * afterwards, FinishedPositionTween hides the object, destroys the character model and unloads
 * unused assets. ComeBack either loads characterLevel additively or reactivates the object and
 * flies it in.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class EmmieCharacter : MonoBehaviour
    {
        public GameObject speechBubble;
        public EnableObject backgroundActionEnabler;
        /// <summary>
        /// Empty means the in-scene object is reused; a level name makes ComeBack load that level
        /// additively instead.
        /// </summary>
        public string characterLevel = "";
        /// <summary>
        /// Checked by FinishedPositionTween; false lets the end of the tween hide the character and
        /// free its model.
        /// </summary>
        public bool willBeOnScreen = true;
        public GameObject[] disableOnLeave;
        public GameObject characterObject;
        public static EmmieCharacter Instance;

        public static void Leave()
        {
            if (Instance == null)
            {
                return;
            }
            Instance.willBeOnScreen = false;

            UITweener myTweener = Instance.gameObject.GetComponent<UITweener>();
            if (myTweener)
            {
                // A tweenFactor above 0 means the tween has left its start, so Toggle sends it
                // back the other way; at 0, the tweener is just enabled.
                if (myTweener.tweenFactor > 0)
                {
                    myTweener.Toggle();
                }
                else
                {
                    myTweener.enabled = true;
                }
            }

            if (Instance.backgroundActionEnabler)
            {
                // While away, background actions come every 90 to 120 s, against 5 to 15 s after
                // FlyIn.
                Instance.backgroundActionEnabler.timeDelayMin = 90;
                Instance.backgroundActionEnabler.timeDelayMax = 120;
            }
            foreach (GameObject go in Instance.disableOnLeave)
            {
                // Every entry of disableOnLeave must be non-null.
                go.SetActive(false);
            }
        }
        public static void ComeBack()
        {
            if (Instance == null)
            {
                return;
            }
            if (Instance.characterLevel != "")
            {
                // With a level named, nothing else happens here; the object is not reactivated and
                // FlyIn is not called.
                Application.LoadLevelAdditive(Instance.characterLevel);
            }
            else
            {
                Instance.willBeOnScreen = true;
                Instance.gameObject.SetActive(true);
                if (Instance.characterObject == null)
                {
                    if (Instance.characterObject)
                    {
                        Instance.characterObject.transform.parent = Instance.transform;
                        Instance.characterObject.transform.localPosition = Vector3.zero;
                        Instance.characterObject.transform.localRotation = Quaternion.identity;
                        Instance.characterObject.transform.localScale = Vector3.one;
                    }
                }
                FlyIn();
            }
        }
        public static void FlyIn()
        {
            // FlyIn uses Instance without a null check, unlike Leave and ComeBack.
            UITweener myTweener = Instance.gameObject.GetComponent<UITweener>();
            if (myTweener)
            {
                // A tween that has already moved is restarted from its beginning; one still at its
                // start is toggled to play.
                if (myTweener.tweenFactor > 0)
                {
                    myTweener.ResetToBeginning();
                    myTweener.PlayForward();
                }
                else
                {
                    myTweener.Toggle();
                }
            }
            if (Instance.backgroundActionEnabler)
            {
                Instance.backgroundActionEnabler.timeDelayMin = 5;
                Instance.backgroundActionEnabler.timeDelayMax = 15;
            }
        }

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Works depth first: it clears each child's mesh reference, destroys that child's subtree,
        /// then destroys the child itself. The parent object is kept. Destroy is deferred by Unity,
        /// so the loop over the children is not disturbed.
        /// </summary>
        public void DestroyAllMeshesRecursive(GameObject parent)
        {
            foreach (Transform child in parent.transform)
            {
                MeshFilter mf = child.GetComponent<MeshFilter>();
                if (mf != null && mf.mesh != null)
                {
                    mf.mesh = null;
                }
                DestroyAllMeshesRecursive(child.gameObject);
                Destroy(child.gameObject);
            }
        }
        public void FinishedPositionTween()
        {
            // The work below runs only after Leave; a fly-in tween ending leaves everything as it
            // is.
            if (!willBeOnScreen)
            {
                gameObject.SetActive(false);
                if (characterObject)
                {
                    //if character was running an animation as it is destroyed, materials can remain in the scene hogging memory
                    //manually destroy any meshes in the character
                    DestroyAllMeshesRecursive(characterObject);
                    Destroy(characterObject);
                    characterObject = null;
                }
                // Called after the destroys are queued.
                Resources.UnloadUnusedAssets();
            }
        }
    }
}
