// Stand-in for the .NET Framework's System.Management.Instrumentation.ManagedNameAttribute,
// which .NET 10 does not have: it only carries the name.
using System;

namespace System.Management.Instrumentation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ManagedNameAttribute : Attribute
    {
        public ManagedNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
