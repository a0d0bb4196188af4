/*
 * Identifies an engine module; Unknown is the zero default value.
 */
namespace Doozy.Engine
{
    public enum Module { Unknown, Nody, Touchy, Soundy, UI }
}
