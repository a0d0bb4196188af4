// Stand-in for NodeCanvas.Framework.GlobalBlackboard (NodeCanvas): a scene blackboard found by its identifier.
using System.Collections.Generic;

namespace NodeCanvas.Framework
{
    public class GlobalBlackboard : Blackboard
    {
        static readonly List<GlobalBlackboard> s_All = new List<GlobalBlackboard>();

        /// <summary>The name Find looks for; empty means the object's name.</summary>
        public string identifier;

        public static IReadOnlyList<GlobalBlackboard> allGlobals => s_All;

        /// <summary>The live global blackboard with that identifier, or null.</summary>
        public static GlobalBlackboard Find(string name)
        {
            s_All.RemoveAll(b => b == null);
            return s_All.Find(b => b.Identifier == name);
        }

        string Identifier => string.IsNullOrEmpty(identifier) ? name : identifier;

        protected virtual void Awake()
        {
            if (!s_All.Contains(this)) s_All.Add(this);
        }

        protected virtual void OnDestroy()
        {
            s_All.Remove(this);
        }
    }
}
