using System;

namespace Privobex.BuildMaster.Den
{
    /// <summary>An extension's version as the gallery writes it: major.minor.patch.</summary>
    internal sealed class ExtensionVersion : IComparable<ExtensionVersion>
    {
        public ExtensionVersion(int major, int minor, int patch)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }

        public int CompareTo(ExtensionVersion other)
        {
            if (other == null)
                return 1;
            int c = this.Major.CompareTo(other.Major);
            if (c == 0)
                c = this.Minor.CompareTo(other.Minor);
            return c != 0 ? c : this.Patch.CompareTo(other.Patch);
        }

        public override string ToString() => $"{this.Major}.{this.Minor}.{this.Patch}";
    }
}
