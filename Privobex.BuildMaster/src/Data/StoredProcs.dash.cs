using Privobex.BuildMaster.Data.StoredProcedures;

namespace Privobex.BuildMaster.Data;

// The older dashboards: a dashboard of a scope for an application, its gadgets, and a gadget saved.
public static partial class StoredProcs
{
    public static StoredProcedure<Tables.Dashboards> Dashboards_GetDashboard(int? Application_Id, string DashboardScope_Code)
        => new("Dashboards_GetDashboard", Arg.Int("@Application_Id", Application_Id), Arg.Code("@DashboardScope_Code", DashboardScope_Code));
    public static StoredProcedure<Tables.DashboardGadgets_Extended> Dashboards_GetGadgets(int? Dashboard_Id)
        => new("Dashboards_GetGadgets", Arg.Int("@Dashboard_Id", Dashboard_Id));
    public static StoredProcedure Dashboards_CreateOrUpdateGadget(int? Gadget_Id, int? Dashboard_Id, int? Dashboard_Zone, int? Display_Sequence, string DashboardGadget_Name, string DashboardGadget_Description, string DashboardGadget_Configuration)
        => new("Dashboards_CreateOrUpdateGadget", Arg.Int("@Gadget_Id", Gadget_Id), Arg.Int("@Dashboard_Id", Dashboard_Id), Arg.Int("@Dashboard_Zone", Dashboard_Zone), Arg.Int("@Display_Sequence", Display_Sequence),
            Arg.Text("@DashboardGadget_Name", DashboardGadget_Name), Arg.Text("@DashboardGadget_Description", DashboardGadget_Description), Arg.Text("@DashboardGadget_Configuration", DashboardGadget_Configuration));

    /// <summary>The notes of a release (none when there is no such release), or of one build of it, named by their numbers.</summary>
    public static Releases_GetReleaseNotes Releases_GetReleaseNotes(int? Application_Id, string Release_Number, string Build_Number)
        => new(DB.Releases_GetReleaseSlim(Application_Id, Release_Number)?.Release_Id, Build_Number == null ? null : DB.Builds_GetBuild(Application_Id, Release_Number, Build_Number)?.Build_Id);
}
