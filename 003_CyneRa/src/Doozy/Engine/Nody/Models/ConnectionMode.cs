/*
 * Whether a connection overrides existing ones or allows multiple.
 */
namespace Doozy.Engine.Nody.Models
{
    public enum ConnectionMode { Override, Multiple }
}
