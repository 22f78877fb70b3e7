namespace Privobex.BuildMaster.Data.Tables;

/// <summary>The columns of an ExtensionConfigurations row that the configuration profile pages read.</summary>
public sealed partial class ExtensionConfigurations
{
    public string ExtensionConfigurer_Name { get; set; }
    public bool Default_Indicator { get; set; }
}
