/*
 * Three play modes: normal, ghost and fly. Normal is 0, so it is the default.
 */
namespace CyneRa.PlanetCollabScene
{
    public enum PlanetPlayStateGameMode
    {
        normal,
        ghost,
        fly,
    }
}
