/*
 * An immutable, validated record of one licensed quantity. It compares the units in use with the
 * units licensed and keeps a display text built from the two counts.
 */
using System;

namespace Privobex.BuildMaster.Licensing
{
    public sealed class LicensableProperty
    {
        public LicensableProperty(string name, int usedCount, int licenseCount)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (usedCount < 0)
                throw new ArgumentOutOfRangeException("usedCount");
            if (licenseCount < 0)
                throw new ArgumentOutOfRangeException("licenseCount");

            this.Name = name;
            // Equal counts are compliant. For example, 5 used of 5 licensed passes and 6 of 5
            // fails.
            this.Compliant = usedCount <= licenseCount;
            this.Description = string.Format("{0} ({1} in use)", licenseCount, usedCount);
        }

        public string Name { get; }
        public bool Compliant { get; }
        public string Description { get; }
    }
}
