namespace Privobex.BuildMaster;

/// <summary>
/// The rows of the Configuration table that <see cref="BuildMasterConfig"/> reads and writes, by
/// key (without case), through the two-minute cache of <see cref="ConfigValues"/>.
/// </summary>
internal static class BuildMasterConfiguration
{
    public static string? GetValue(string key) => AH.NullIf(ConfigValues.GetValue(key), string.Empty);
    public static void SetValue(string key, string? value) => ConfigValues.SetValue(key, value);
    public static void InvalidateCache() => ConfigValues.InvalidateCache();
}
