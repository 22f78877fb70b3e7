namespace Privobex.BuildMaster.Data.StoredProcedures;

/// <summary>
/// Runs Applications_CreateApplication through <see cref="DB.Applications_CreateApplication"/>.
/// </summary>
public sealed class Applications_CreateApplication(string Application_Name, string ReleaseNumber_Scheme_Name, string BuildNumber_Scheme_Name, int? ApplicationGroup_Id, string CreatedBy_User_Name, System.DateTime? CreatedOn_Date, string ModifiedBy_User_Name, System.DateTime? ModifiedOn_Date, string Application_Description, string ApplicationConfiguration_Xml, string Raft_Name, int? Application_Id)
{
    /// <summary>
    /// Runs the procedure and returns the value of its output parameter.
    /// </summary>
    public int? Execute() => DB.Applications_CreateApplication(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id);
    public void ExecuteNonQuery() => DB.Applications_CreateApplication(Application_Name, ReleaseNumber_Scheme_Name, BuildNumber_Scheme_Name, ApplicationGroup_Id, CreatedBy_User_Name, CreatedOn_Date, ModifiedBy_User_Name, ModifiedOn_Date, Application_Description, ApplicationConfiguration_Xml, Raft_Name, Application_Id);
}
