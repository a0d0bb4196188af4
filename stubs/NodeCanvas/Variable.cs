// Stand-in for NodeCanvas.Framework.Variable (NodeCanvas): a named blackboard value.
using System;

namespace NodeCanvas.Framework
{
    public class Variable
    {
        public Variable(string name, Type varType, object value)
        {
            this.name = name;
            this.varType = varType ?? typeof(object);
            this.value = value;
        }

        public string name { get; }
        public Type varType { get; }
        /// <summary>
        /// Stores any object whatever varType says; NodeCanvas's typed Variable&lt;T&gt; holds only
        /// its own type.
        /// </summary>
        public object value { get; set; }
    }
}
