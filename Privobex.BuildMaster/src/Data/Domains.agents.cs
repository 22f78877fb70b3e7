namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// Whether an older membership procedure adds or removes (its AddRemove_Indicator argument, a
    /// Y/N flag like every indicator of the schema).
    /// </summary>
    public static class AddOrRemove
    {
        public const string Add = "Y";
        public const string Remove = "N";
    }
}
