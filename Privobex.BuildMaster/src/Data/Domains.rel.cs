namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// The kinds of principal a change control names as responsible (ChangeControls.PrincipalType_Code).
    /// </summary>
    public static class PrincipalType
    {
        public const string User = "U";
        public const string Group = "G";
    }
}
