// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>A handler that says for itself whether a valid licence is needed to use it.</summary>
public interface ILicenseable
{
    bool LicenseRequired { get; }
}
