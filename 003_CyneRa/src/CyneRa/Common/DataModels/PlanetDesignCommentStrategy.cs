/*
 * Who may comment on planet designs. AllPlayers is the zero default.
 */
namespace CyneRa.Common.DataModels
{
    public enum PlanetDesignCommentStrategy
    {
        AllPlayers,
        SchoolUsersOnly,
        AdminOnly,
        NoOne,
    }
}
