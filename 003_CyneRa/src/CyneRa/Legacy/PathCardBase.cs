/*
 * Base for cards on a challenge path: holds the card's challenge and index and the directional
 * path connectors leaving it, with empty virtual hooks that subclasses override. ShowPath
 * activates the connector for one direction, colours its dots and stores it in nextPath, which
 * IsNextUnlocked later reads back.
 */
using System;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class PathCardBase : MonoBehaviour
    {
        [System.Serializable]
        public struct Path
        {
            public GameObject root;
            public ChallengePath.Direction direction;
            public Transform dotParent;
        }

        [Header("Basic Components")]
        public Challenge challenge;
        public int idx;
        public Path[] paths;
        public Path? nextPath;
        public GameObject tapGesture;
        public GameObject offlineImage;
        public GameObject lockedPanel;
        public GameObject loadingPanel;

        /// <summary>
        /// The unlock state is read back from the colour ShowPath gave the first dot, where white
        /// means unlocked; dotParent needs at least one child.
        /// </summary>
        public bool IsNextUnlocked { get { return nextPath.HasValue ? nextPath.Value.dotParent.GetChild(0).GetComponent<UISprite>().color == Color.white : false; } }

        public virtual void SetValues(Challenge challenge)
        {
        }

        public virtual void SetLoadingState(bool loading)
        {
        }

        public virtual void ConfigureToStatus(bool fromEditor = false)
        {
        }

        public virtual void SetHighlightedState(bool highlighted)
        {
        }

        public virtual void Unlock()
        {
        }

        public void ShowPath(ChallengePath.Direction direction, bool pathUnlocked)
        {
            foreach (Path path in paths)
            {
                path.root.SetActive(path.direction == direction);
                if (path.direction == direction)
                {
                    // Locked dots take a tint chosen by ChallengeManager's current location: one
                    // for basic challenges, one for curriculum challenges and one for every other
                    // location.
                    Color dotColour = (pathUnlocked) ? Color.white : (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.basicChallenges ? new Color(117f / 255f, 199f / 255f, 195f / 255f) : (ChallengeManager.Instance.currentLocation == ChallengeManager.ChallengeLocation.curriculumChallenges ? new Color(255f / 255f, 228f / 255f, 171f / 255f) : new Color(218f / 255f, 158f / 255f, 221f / 255f)));
                    for (int i = 0; i < path.dotParent.childCount; i++)
                    {
                        path.dotParent.GetChild(i).GetComponent<UISprite>().color = dotColour;
                    }
                    // If no path matches the direction, nextPath keeps its earlier value.
                    nextPath = path;
                }
            }
        }
    }
}
