namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class SetupTemplates
{
    /// <summary>
    /// Whether the template is listed: the flag the setup template pages write as the third argument of
    /// SetupTemplates_CreateOrUpdateSetupTemplate (false hides it), stored in BuiltIn_Indicator.
    /// </summary>
    public bool Active_Indicator => this.BuiltIn_Indicator;
}
