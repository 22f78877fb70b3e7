// Replacement for the maker's core library: only the members this product calls.
using System.Globalization;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.UPack;

/// <summary>A semantic version (major.minor.patch[-prerelease][+build]), ordered as semver orders it; build metadata is ignored in comparisons.</summary>
[Serializable]
public sealed class UniversalPackageVersion : IEquatable<UniversalPackageVersion>, IComparable<UniversalPackageVersion>, IComparable
{
    private static readonly Regex SemanticVersionRegex = new(
        @"^(?<1>0|[1-9][0-9]*)\.(?<2>0|[1-9][0-9]*)\.(?<3>0|[1-9][0-9]*)(-(?<4>[0-9a-zA-Z\.-]+))?(\+(?<5>[0-9a-zA-Z\.-]+))?$",
        RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

    public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease = null, string build = null)
    {
        if (major < 0 || minor < 0 || patch < 0)
            throw new ArgumentOutOfRangeException(nameof(major), "Version parts can't be negative.");
        this.Major = major;
        this.Minor = minor;
        this.Patch = patch;
        this.Prerelease = string.IsNullOrEmpty(prerelease) ? null : prerelease;
        this.Build = string.IsNullOrEmpty(build) ? null : build;
    }

    public UniversalPackageVersion(int major, int minor, int patch)
        : this(new BigInteger(major), new BigInteger(minor), new BigInteger(patch))
    {
    }

    public BigInteger Major { get; }
    public BigInteger Minor { get; }
    public BigInteger Patch { get; }
    public string Prerelease { get; }
    public string Build { get; }

    public static UniversalPackageVersion Parse(string s)
    {
        var v = TryParse(s);
        return v ?? throw new FormatException($"\"{s}\" is not a valid semantic version.");
    }

    public static UniversalPackageVersion TryParse(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;
        var m = SemanticVersionRegex.Match(s.Trim());
        if (!m.Success)
            return null;
        return new UniversalPackageVersion(
            BigInteger.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
            BigInteger.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
            BigInteger.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
            m.Groups[4].Success ? m.Groups[4].Value : null,
            m.Groups[5].Success ? m.Groups[5].Value : null);
    }

    public override string ToString()
    {
        var s = this.Major.ToString(CultureInfo.InvariantCulture) + "." + this.Minor.ToString(CultureInfo.InvariantCulture) + "." + this.Patch.ToString(CultureInfo.InvariantCulture);
        if (this.Prerelease != null)
            s += "-" + this.Prerelease;
        if (this.Build != null)
            s += "+" + this.Build;
        return s;
    }

    public bool Equals(UniversalPackageVersion other) => other is not null && this.CompareTo(other) == 0 && this.Build == other.Build;
    public override bool Equals(object obj) => this.Equals(obj as UniversalPackageVersion);
    public override int GetHashCode() => this.Major.GetHashCode() ^ (this.Minor.GetHashCode() << 5) ^ (this.Patch.GetHashCode() << 10) ^ (this.Prerelease?.GetHashCode() ?? 0);

    public int CompareTo(object obj) => this.CompareTo(obj as UniversalPackageVersion);

    public int CompareTo(UniversalPackageVersion other)
    {
        if (other is null)
            return 1;
        int c = this.Major.CompareTo(other.Major);
        if (c != 0)
            return c;
        c = this.Minor.CompareTo(other.Minor);
        if (c != 0)
            return c;
        c = this.Patch.CompareTo(other.Patch);
        if (c != 0)
            return c;
        return ComparePrerelease(this.Prerelease, other.Prerelease);
    }

    private static int ComparePrerelease(string a, string b)
    {
        if (a == b)
            return 0;
        if (a == null)
            return 1;
        if (b == null)
            return -1;
        var pa = a.Split('.');
        var pb = b.Split('.');
        for (int i = 0; i < Math.Min(pa.Length, pb.Length); i++)
        {
            bool na = BigInteger.TryParse(pa[i], NumberStyles.None, CultureInfo.InvariantCulture, out var ia);
            bool nb = BigInteger.TryParse(pb[i], NumberStyles.None, CultureInfo.InvariantCulture, out var ib);
            int c = na && nb ? ia.CompareTo(ib) : na ? -1 : nb ? 1 : string.CompareOrdinal(pa[i], pb[i]);
            if (c != 0)
                return c;
        }
        return pa.Length.CompareTo(pb.Length);
    }

    public static bool operator ==(UniversalPackageVersion a, UniversalPackageVersion b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(UniversalPackageVersion a, UniversalPackageVersion b) => !(a == b);
    public static bool operator <(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) < 0;
    public static bool operator >(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) > 0;
    public static bool operator <=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) <= 0;
    public static bool operator >=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) >= 0;

    private static int Compare(UniversalPackageVersion a, UniversalPackageVersion b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
}
