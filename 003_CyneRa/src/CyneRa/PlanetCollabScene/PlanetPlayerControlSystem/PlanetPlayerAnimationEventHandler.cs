/*
 * Holds string constants for animation names, plus a component that relays an animation step to
 * the event bus. PlayStepFX has no callers in code; Unity animation events can call it by name,
 * and it raises PlanetCollab_OnLocalPlayerMoveStep with this transform as the payload.
 */
using Custom.Editor;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem
{
    public class PlanetAnimationControllerConstant
    {
        public const string Spin = "Spin";
        public const string Wave = "Wave";
        public const string CrossJump = "CrossJump";
        public const string Dance = "Dance";
        public const string Capoeira = "Capoeira";
        public const string Clap = "Clap";
        public const string Fly = "Fly";
    }
    public class PlanetPlayerAnimationEventHandler : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField]
        private Custom.PriorityEventService.EventNotifier _mmEventNotifier;

        #region Animation Event

        void PlayStepFX()
        {
            _mmEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerMoveStep", transform);
        }

        #endregion
    }
}
