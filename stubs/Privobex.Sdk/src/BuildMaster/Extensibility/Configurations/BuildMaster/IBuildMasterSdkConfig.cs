// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.BuildMaster.Extensibility.Configurations.BuildMaster;

/// <summary>Marks the product's configuration for the SDK; the records it hands over are nested in <see cref="Privobex.SDK"/>.</summary>
public interface IBuildMasterSdkConfig
{
}
