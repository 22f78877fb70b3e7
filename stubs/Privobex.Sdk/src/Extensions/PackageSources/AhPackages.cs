// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;

namespace Privobex.Extensions.PackageSources;

/// <summary>Finds package sources by name.</summary>
public static class AhPackages
{
    /// <summary>The stored package source named <paramref name="name"/> visible in the scope; null when there is none.</summary>
    public static ValueTask<IPackageSource> GetPackageSourceAsync(string name, IResourceResolutionContext context, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(name))
            return new ValueTask<IPackageSource>((IPackageSource)null);
        var info = SDK.GetSecureResources(context ?? new ResourceResolutionContext(null))
            .Where(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(r.QualifiedName, name, StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => r.ApplicationId == null ? 1 : 0)
            .FirstOrDefault();
        var source = SDK.Deserialize(info) as IPackageSource;
        if (source is Privobex.Extensions.SecureResources.UniversalPackageSource universal)
            universal.ResourceName = info.Name;
        return new ValueTask<IPackageSource>(source);
    }

    /// <summary>The stored package source named <paramref name="name"/> visible from the operation's application; null when there is none.</summary>
    public static ValueTask<IPackageSource> GetPackageSourceAsync(string name, IOperationExecutionContext context, CancellationToken cancellationToken)
        => GetPackageSourceAsync(name, new ResourceResolutionContext(context?.ProjectId), cancellationToken);
}
