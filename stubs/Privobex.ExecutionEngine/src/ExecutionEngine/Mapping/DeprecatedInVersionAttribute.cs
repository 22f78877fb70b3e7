// Replacement for the maker's Privobex.ExecutionEngine library: only the members this product calls.
using System;

namespace Privobex.ExecutionEngine.Mapping
{
    /// <summary>Marks an operation or function as deprecated since the given version (shown on the reference pages).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DeprecatedInVersionAttribute : Attribute
    {
        public DeprecatedInVersionAttribute(string deprecatedVersion)
        {
            this.DeprecatedVersion = Version.Parse(deprecatedVersion);
        }

        public Version DeprecatedVersion { get; }
    }
}
