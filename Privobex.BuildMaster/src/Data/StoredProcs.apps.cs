using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

/// <summary>
/// The older calls of the application, recipe and notifier pages.
/// </summary>
public static partial class StoredProcs
{
    /// <summary>The providers of the type (one row a provider).</summary>
    public static StoredProcedure Providers_GetProviders(string ProviderType_Code) => new("Providers_GetProviders", Arg.Code("@ProviderType_Code", ProviderType_Code));

    /// <summary>Creates (with no id) or updates a notifier; a trigger has no owner.</summary>
    public static StoredProcedure Notifiers_CreateOrUpdateNotifier(int? Notifier_Id, string Notifier_Name, string Notifier_Description, string Notifier_Configuration, string Owner_User_Name, string Active_Indicator, string Event_Codes_Csv)
        => new("Notifiers_CreateOrUpdateNotifier", Arg.Int("@Notifier_Id", Notifier_Id), Arg.Text("@Notifier_Name", Notifier_Name), Arg.Text("@Notifier_Description", Notifier_Description),
            Arg.Text("@Notifier_Configuration", Notifier_Configuration), Arg.Text("@Owner_User_Name", Owner_User_Name), Arg.YN("@Active_Indicator", Active_Indicator), Arg.Text("@Event_Codes_Csv", Event_Codes_Csv));
}
