/*
 * Base planet environment state; subclasses hide StateName and override GetStateName so each
 * registers under its own name.
 */
using Custom.Tool;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState : CustomEventStateGeneric
    {
        public const string StateName = "PlanetEnvironmentState";
        public override string GetStateName => StateName;
    }
}
