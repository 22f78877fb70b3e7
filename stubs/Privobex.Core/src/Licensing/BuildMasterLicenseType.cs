// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Licensing;

/// <summary>The editions a license key may name (every spelling the product uses).</summary>
public enum BuildMasterLicenseType
{
    Unknown = 0,
    Free,
    Express,
    Basic,
    BasicEnterprise,
    Plus,
    Professional,
    Enterprise,
    Trial,
    EnterpriseTrial,
    FreeForOpenSource
}
