/*
 * Who may modify planet designs. OwnerOrAdminOnly is the zero default.
 */
namespace CyneRa.Common.DataModels
{
    public enum PlanetDesignModifyStrategy
    {
        OwnerOrAdminOnly,
        AllPlayers,
        SchoolUsersOnly,
        AdminOnly,
        NoOne,
    }
}
