namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The link the build overview gives a package's name.
/// </summary>
public sealed partial class Packages_Extended
{
    /// <summary>The feed of the package source the package was attached from; null when that source is gone.</summary>
    public string GetViewUrl()
    {
        return SDK.GetPackageSources()
            .FirstOrDefault(s => string.Equals(s.ResourceInfo.QualifiedName, this.PackageSource_Name, StringComparison.OrdinalIgnoreCase) || string.Equals(s.ResourceInfo.Name, this.PackageSource_Name, StringComparison.OrdinalIgnoreCase))
            ?.FeedUrl;
    }
}
