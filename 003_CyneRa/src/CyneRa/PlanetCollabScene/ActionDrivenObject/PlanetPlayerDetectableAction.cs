/*
 * Player version of the detectable action that keeps a reference to the PlanetPlayerController,
 * looking it up on its own GameObject when the Inspector leaves it empty.
 */
using CyneRa.PlanetCollabScene.PlanetPlayerControlSystem;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetPlayerDetectableAction : PlanetDetectableObjectAction
    {
        [Header("Player Components")]
        [Tooltip("Character to be controlled. If not assigned, this will look into this GameObject.")]
        [SerializeField] private PlanetPlayerController _playerController;

        private void Start()
        {
            // An Inspector assignment takes precedence; GetComponent is only the fallback.
            if (_playerController == null)
            {
                _playerController = GetComponent<PlanetPlayerController>();
            }
        }
    }
}
