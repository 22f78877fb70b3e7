/*
 * Holds operation namespace names as constants, each equal to its own field name through nameof,
 * so renaming a field also changes the string it yields.
 */
namespace Privobex.BuildMaster.Extensibility.Operations;

internal static class Namespaces
{
    public const string Files = nameof(Files);
    public const string IIS = nameof(IIS);
    public const string PowerShell = nameof(PowerShell);
    public const string Windows = nameof(Windows);
    public const string Linux = nameof(Linux);
    public const string SourceControl = nameof(SourceControl);
    public const string Issues = nameof(Issues);
    public const string Databases = nameof(Databases);
    public const string Http = nameof(Http);
    public const string Reports = nameof(Reports);
    public const string ProGet = nameof(ProGet);
}
