/*
 * Audio cue names in two families. The AudioEvent_ keys cover UI feedback, the context wheel,
 * design spawning, ping and dispose. The Audio_ keys cover player movement, design add and remove,
 * spawning, UI sounds, the context wheel, planet entry and ping. Each value repeats its constant
 * name.
 */
namespace CyneRa.PlanetCollabScene
{
    public static class PlanetCollab_AudioConstants
    {
        /// <summary>
        /// UI CLICK
        /// </summary>
        public const string PlanetCollab_AudioEvent_UIClick = "PlanetCollab_AudioEvent_UIClick";
        /// <summary>
        /// UI Confirmation
        /// </summary>
        public const string PlanetCollab_AudioEvent_UIConfirm = "PlanetCollab_AudioEvent_UIConfirm";
        /// <summary>
        /// UI Back
        /// </summary>
        public const string PlanetCollab_AudioEvent_UIBack = "PlanetCollab_AudioEvent_UIBack";
        /// <summary>
        /// UI Show
        /// </summary>
        public const string PlanetCollab_AudioEvent_UIShow = "PlanetCollab_AudioEvent_UIShow";
        /// <summary>
        /// ContextWheelShow and Dispose have no member in the AudioEvents enum, whose seven members
        /// end at Ping.
        /// </summary>
        public const string PlanetCollab_AudioEvent_ContextWheelShow = "PlanetCollab_AudioEvent_ContextWheelShow";
        public const string PlanetCollab_AudioEvent_DesignSpawning = "PlanetCollab_AudioEvent_DesignSpawning";
        public const string PlanetCollab_AudioEvent_DesignSpawned = "PlanetCollab_AudioEvent_DesignSpawned";
        public const string PlanetCollab_AudioEvent_Ping = "PlanetCollab_AudioEvent_Ping";
        public const string PlanetCollab_AudioEvent_Dispose = "PlanetCollab_AudioEvent_Dispose";
        
        /// <summary>
        /// Five player movement sounds, with crouch and uncrouch kept as separate keys; none of
        /// them has an AudioEvent_ counterpart.
        /// </summary>
        public const string PlanetCollab_Audio_PlayerStep = "PlanetCollab_Audio_PlayerStep";
        public const string PlanetCollab_Audio_PlayerLand = "PlanetCollab_Audio_PlayerLand";
        public const string PlanetCollab_Audio_PlayerJump = "PlanetCollab_Audio_PlayerJump";
        public const string PlanetCollab_Audio_PlayerCrouch = "PlanetCollab_Audio_PlayerCrouch";
        public const string PlanetCollab_Audio_PlayerUnCrouch = "PlanetCollab_Audio_PlayerUnCrouch";
        
        public const string PlanetCollab_Audio_AddDesign = "PlanetCollab_Audio_AddDesign";
        public const string PlanetCollab_Audio_RemoveDesign = "PlanetCollab_Audio_RemoveDesign";
        
        /// <summary>
        /// These repeat the spawn stages from the AudioEvent_ family under the Audio_ prefix, as do
        /// the four UI keys that follow.
        /// </summary>
        public const string PlanetCollab_Audio_DesignSpawning = "PlanetCollab_Audio_DesignSpawning";
        public const string PlanetCollab_Audio_DesignSpawned = "PlanetCollab_Audio_DesignSpawned";
        
        public const string PlanetCollab_Audio_UIClick = "PlanetCollab_Audio_UIClick";
        public const string PlanetCollab_Audio_UIConfirm = "PlanetCollab_Audio_UIConfirm";
        public const string PlanetCollab_Audio_UIBack = "PlanetCollab_Audio_UIBack";
        public const string PlanetCollab_Audio_UIShow = "PlanetCollab_Audio_UIShow";
        
        public const string PlanetCollab_Audio_ContextWheelShow = "PlanetCollab_Audio_ContextWheelShow";
    
        /// <summary>
        /// PlanetEnter exists only in the Audio_ family, while Dispose exists only among the
        /// AudioEvent_ keys.
        /// </summary>
        public const string PlanetCollab_Audio_PlanetEnter = "PlanetCollab_Audio_PlanetEnter";
        
        public const string PlanetCollab_Audio_Ping = "PlanetCollab_Audio_Ping";
    }
}
