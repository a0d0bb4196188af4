/*
 * Who may delete planet designs. The zero default is OwnerOrAdminOnly.
 */
namespace CyneRa.Common.DataModels
{
    public enum PlanetDesignDeleteStrategy
    {
        OwnerOrAdminOnly,
        AllPlayers,
        AdminOnly,
        NoOne
    }
}
