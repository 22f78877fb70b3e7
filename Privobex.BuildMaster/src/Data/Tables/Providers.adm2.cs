namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class Providers
{
    /// <summary>True for a provider the product made for itself (the provider list's internal filter).</summary>
    public bool Internal_Indicator { get; set; }
}
