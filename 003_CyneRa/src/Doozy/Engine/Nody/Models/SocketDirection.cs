/*
 * Marks a node socket as input or output.
 */
namespace Doozy.Engine.Nody.Models
{
    public enum SocketDirection { Input, Output }
}
