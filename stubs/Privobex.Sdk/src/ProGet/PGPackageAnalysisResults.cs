// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>The compliance results a package server reports for a package.</summary>
public static class PGPackageAnalysisResults
{
    public const string Compliant = "Compliant";
    public const string Noncompliant = "Noncompliant";
    public const string Warn = "Warn";
    public const string Inconclusive = "Inconclusive";
    public const string Error = "Error";
}
