namespace Privobex.BuildMaster.Licensing
{
    /// <summary>
    /// The binary form of a license key, read by <see cref="Entry"/> and <see cref="Crc24Entry"/>
    /// as ranges of bits. It only holds the bytes: whether a key is valid is decided elsewhere.
    /// </summary>
    public abstract class LicenseKeyBase : RawData
    {
        protected LicenseKeyBase(byte[] data)
            : base(data)
        {
        }
    }
}
