// Stand-in for JetBrains.Annotations.UsedImplicitlyAttribute (JetBrains Annotations): a code-analysis marker only.
using System;

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute { }
}
