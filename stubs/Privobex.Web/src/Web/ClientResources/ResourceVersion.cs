// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>A generation of client scripts (a jQuery version set) that resources declare they work with.</summary>
    public class ResourceVersion : IEquatable<ResourceVersion>
    {
        public ResourceVersion(string versionString)
        {
            this.VersionString = versionString ?? throw new ArgumentNullException(nameof(versionString));
        }

        public string VersionString { get; }

        public bool Equals(ResourceVersion other) => other != null && string.Equals(this.VersionString, other.VersionString, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => this.Equals(obj as ResourceVersion);
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(this.VersionString);
        public override string ToString() => this.VersionString;
    }
}
