// Stand-in part of FishNet's code generation (no FishNet type): the serializers FishNet generates or a project writes
// in FishNet.Serializing.Generated register themselves in [RuntimeInitializeOnLoadMethod] methods, which Unity runs at
// load. Here they are run the first time a NetworkManager wakes or a writer or reader is looked for and not found.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace FishNet.Serializing
{
    internal static class GeneratedSerializers
    {
        const string GeneratedNamespace = "FishNet.Serializing.Generated";
        static readonly HashSet<Assembly> s_Scanned = new HashSet<Assembly>();
        static int s_AssemblyCount;

        /// <summary>Runs the registrations of assemblies not seen yet; whether any ran.</summary>
        internal static bool EnsureLoaded()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length == s_AssemblyCount) return false;
            s_AssemblyCount = assemblies.Length;
            bool ran = false;
            foreach (Assembly assembly in assemblies)
            {
                if (!s_Scanned.Add(assembly) || assembly.IsDynamic) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                {
                    if (type.Namespace != GeneratedNamespace) continue;
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.GetParameters().Length != 0 || method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() == null) continue;
                        try { method.Invoke(null, null); ran = true; }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
                }
            }
            return ran;
        }
    }
}
