// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>The feed types of a package server.</summary>
public static class PGFeedTypes
{
    public const string Universal = "universal";
    public const string NuGet = "nuget";
    public const string Npm = "npm";
    public const string PyPI = "pypi";
    public const string Maven = "maven";
    public const string Docker = "docker";
    public const string Helm = "helm";
    public const string Asset = "asset";

    public static string[] GetValues() => [Universal, NuGet, Npm, PyPI, Maven, Docker, Helm, Asset];
}
