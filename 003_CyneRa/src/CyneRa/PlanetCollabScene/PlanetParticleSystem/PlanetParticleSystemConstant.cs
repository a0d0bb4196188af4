/*
 * Particle effect names for adding, loading, finishing loading and disposing designs, for design
 * culling starting or ending, and for players joining or leaving. Two more keys request spawning
 * and disposing an effect.
 */
namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    public static class PlanetParticleSystemConstant
    {
        public const string ParticleName_AddDesign = "ParticleName_AddDesign";
        public const string ParticleName_LoadDesign = "ParticleName_LoadDesign";
        public const string ParticleName_LoadDesignComplete = "ParticleName_LoadDesignComplete";
        public const string ParticleName_DisposingDesign = "ParticleName_DisposingDesign";
        public const string ParticleName_PlayerJoinPlanet = "ParticleName_PlayerJoinPlanet";
        public const string ParticleName_PlayerLeavePlanet = "ParticleName_PlayerLeavePlanet";
        public const string ParticleName_DesignStartCulling = "ParticleName_DesignStartCulling";
        public const string ParticleName_DesignStartDeCulling = "ParticleName_DesignStartDeCulling";

        /// <summary>
        /// Unlike the ParticleName_ entries, these two request keys carry no prefix.
        /// </summary>
        public const string RequestToSpawnParticle = "RequestToSpawnParticle";
        public const string DisposeParticleEffect = "DisposeParticleEffect";
    }
}
