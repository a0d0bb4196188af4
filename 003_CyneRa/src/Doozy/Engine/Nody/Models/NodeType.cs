/*
 * Graph node categories: start, enter, exit, subgraph, general, global.
 */
namespace Doozy.Engine.Nody.Models
{
    public enum NodeType { Start, Enter, Exit, SubGraph, General, Global }
}
