// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Text.RegularExpressions;

namespace Privobex.UPack
{
    /// <summary>
    /// A semantic version (major.minor.patch[-prerelease][+build]). Versions compare by their numbers, then a
    /// prerelease sorts before its release; build metadata is ignored. A null version sorts before every other.
    /// </summary>
    public sealed class UniversalPackageVersion : IComparable<UniversalPackageVersion>, IEquatable<UniversalPackageVersion>
    {
        private static readonly Regex Pattern = new Regex(@"^(?<1>[0-9]+)\.(?<2>[0-9]+)\.(?<3>[0-9]+)(-(?<4>[0-9A-Za-z.-]+))?(\+(?<5>[0-9A-Za-z.-]+))?$", RegexOptions.ExplicitCapture);

        public UniversalPackageVersion(int major, int minor, int patch, string prerelease = null, string build = null)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.Prerelease = string.IsNullOrEmpty(prerelease) ? null : prerelease;
            this.Build = string.IsNullOrEmpty(build) ? null : build;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }
        public string Prerelease { get; }
        public string Build { get; }

        public static UniversalPackageVersion Parse(string s)
        {
            var m = Pattern.Match(s?.Trim() ?? string.Empty);
            if (!m.Success)
                throw new FormatException($"\"{s}\" is not a valid version (major.minor.patch).");
            return new UniversalPackageVersion(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), m.Groups[4].Value, m.Groups[5].Value);
        }

        public int CompareTo(UniversalPackageVersion other)
        {
            if (other is null)
                return 1;
            int c = this.Major.CompareTo(other.Major);
            if (c == 0) c = this.Minor.CompareTo(other.Minor);
            if (c == 0) c = this.Patch.CompareTo(other.Patch);
            if (c == 0 && this.Prerelease != other.Prerelease)
                c = this.Prerelease == null ? 1 : other.Prerelease == null ? -1 : ComparePrerelease(this.Prerelease, other.Prerelease);
            return c;
        }

        // Dot-separated identifiers: numeric ones compare as numbers and sort before alphanumeric ones.
        private static int ComparePrerelease(string a, string b)
        {
            var x = a.Split('.');
            var y = b.Split('.');
            for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
            {
                bool xn = int.TryParse(x[i], out int xi), yn = int.TryParse(y[i], out int yi);
                int c = xn && yn ? xi.CompareTo(yi) : xn ? -1 : yn ? 1 : string.CompareOrdinal(x[i], y[i]);
                if (c != 0)
                    return c;
            }
            return x.Length.CompareTo(y.Length);
        }

        public bool Equals(UniversalPackageVersion other) => other is not null && this.CompareTo(other) == 0;
        public override bool Equals(object obj) => this.Equals(obj as UniversalPackageVersion);
        public override int GetHashCode() => (this.Major, this.Minor, this.Patch, this.Prerelease).GetHashCode();
        public override string ToString() => $"{this.Major}.{this.Minor}.{this.Patch}" + (this.Prerelease != null ? "-" + this.Prerelease : "") + (this.Build != null ? "+" + this.Build : "");

        private static int Compare(UniversalPackageVersion a, UniversalPackageVersion b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
        public static bool operator ==(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) == 0;
        public static bool operator !=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) != 0;
        public static bool operator <(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) < 0;
        public static bool operator >(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) > 0;
        public static bool operator <=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) <= 0;
        public static bool operator >=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) >= 0;
    }
}
