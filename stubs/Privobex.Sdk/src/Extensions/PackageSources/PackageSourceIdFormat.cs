// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensions.PackageSources;

/// <summary>How a package source is reached.</summary>
public enum PackageSourceIdFormat
{
    Unknown,
    /// <summary>A package source stored by the product (a secure resource).</summary>
    BuildMasterNativeApi,
    /// <summary>A feed given by its URL on a package server.</summary>
    ProGetNativeApi,
    Url
}
