// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.Operations;

namespace Privobex.Extensions.SecureResources;

/// <summary>A secure resource that is a package feed.</summary>
public interface IPackageFeedSource
{
    string FeedUrl { get; }
    AttachedPackageType PackageType { get; }
}
