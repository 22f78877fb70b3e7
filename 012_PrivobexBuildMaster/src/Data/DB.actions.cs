using System.Linq;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The actions of the older plans, as the action editor reads and saves them.
    /// </summary>
    public static partial class DB
    {
        public static Tables.ActionGroupActions_Extended Plans_GetAction(int? Plan_Id, int? Action_Sequence) => StoredProcs.Plans_GetAction(Plan_Id, Action_Sequence).Execute().FirstOrDefault();

        /// <summary>
        /// Adds the action to its group when no sequence is given, else updates the action at that
        /// sequence; returns the action's sequence.
        /// </summary>
        public static int? Plans_CreateOrUpdateAction(int? Action_Id, int? Action_Sequence, int? Server_Id, string Server_Variable_Name, string Action_Description, bool ResumeNextOnFailure_Indicator,
            string Configuration_Xml, string Action_NameFormat, bool Active_Indicator, int? Retry_Count, bool Log_Failure_As_Warning_Indicator, int? Target_Server_Id, string Target_Server_Variable_Name, int? ExtensionConfiguration_Id)
        {
            var proc = StoredProcs.Plans_CreateOrUpdateAction(Action_Id, Action_Sequence, Server_Id, Server_Variable_Name, Action_Description, ResumeNextOnFailure_Indicator ? Domains.YN.Yes : Domains.YN.No,
                Configuration_Xml, Action_NameFormat, Active_Indicator ? Domains.YN.Yes : Domains.YN.No, Retry_Count, Log_Failure_As_Warning_Indicator ? Domains.YN.Yes : Domains.YN.No,
                Target_Server_Id, Target_Server_Variable_Name, ExtensionConfiguration_Id);
            proc.ExecuteNonQuery();
            return proc.Action_Sequence;
        }
    }
}
