/*
 * Who may add planet designs. AllPlayers is declared first, so it is the zero default.
 */
namespace CyneRa.Common.DataModels
{
    public enum PlanetDesignAddStrategy
    {
        AllPlayers,
        SchoolUserOnly,
        AdminOnly,
        NoOne,
    }
}
