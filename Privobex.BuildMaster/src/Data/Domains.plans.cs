using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// Which variable syntax a description is rendered for: the newer ($Variable), the legacy
    /// (%VARIABLE%), or both.
    /// </summary>
    [DbDataDomain]
    public static class VariableSupportCodes
    {
        public const string New = "N";
        public const string Legacy = "L";
        public const string All = "A";
    }
}
