// Stand-in for NodeCanvas.Framework.Blackboard (NodeCanvas): named variables on a component (the IBlackboard extension calls as members).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public class Blackboard : MonoBehaviour
    {
        readonly Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();

        public IDictionary<string, Variable> variables => _variables;

        /// <summary>Adds a variable, or replaces the value (and type) of the one with that name.</summary>
        public Variable AddVariable(string varName, object value)
        {
            var variable = new Variable(varName, value?.GetType(), value);
            _variables[varName] = variable;
            return variable;
        }

        public Variable AddVariable<T>(string varName)
        {
            return AddVariable<T>(varName, default);
        }

        public Variable AddVariable<T>(string varName, T value)
        {
            var variable = new Variable(varName, typeof(T), value);
            _variables[varName] = variable;
            return variable;
        }

        /// <summary>The variable of that name (and assignable type, when given), or null.</summary>
        public Variable GetVariable(string varName, Type ofType = null)
        {
            if (varName == null || !_variables.TryGetValue(varName, out var variable)) return null;
            if (ofType != null && !ofType.IsAssignableFrom(variable.varType)) return null;
            return variable;
        }

        /// <summary>The value of the variable, or default(T) when there is none or it is of another type.</summary>
        public T GetVariableValue<T>(string varName)
        {
            var variable = GetVariable(varName);
            return variable != null && variable.value is T value ? value : default;
        }

        /// <summary>Sets the variable's value; a variable the scene did not define is added.</summary>
        public Variable SetVariableValue(string varName, object value)
        {
            if (_variables.TryGetValue(varName, out var variable))
            {
                variable.value = value;
                return variable;
            }
            return AddVariable(varName, value);
        }

        public bool RemoveVariable(string varName)
        {
            return varName != null && _variables.Remove(varName);
        }
    }
}
