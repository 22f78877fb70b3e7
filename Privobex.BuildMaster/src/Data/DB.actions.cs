using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The actions of the older plans, as the action editor reads and saves them, and the action groups
    /// that several plans share.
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

        /// <summary>The action group, then the deployment plans' links to it.</summary>
        public static Outputs.Plans_GetActionGroup Plans_GetActionGroup(int? ActionGroup_Id) => Context.Default.Plans_GetActionGroup(ActionGroup_Id);

        /// <summary>Sets an action group's name, description, predicate and default server, as every plan that links it sees them.</summary>
        public static void Plans_UpdateActionGroup(int? ActionGroup_Id, string actionGroup_Name, string actionGroup_Description, string predicate_Configuration, int? server_Id, string server_Variable_Name)
            => Context.Default.Plans_UpdateActionGroup(ActionGroup_Id, actionGroup_Name, actionGroup_Description, predicate_Configuration, server_Id, server_Variable_Name);

        public static partial class Outputs
        {
            /// <summary>The action group, then the deployment plans' links to it.</summary>
            public sealed class Plans_GetActionGroup
            {
                public required IList<Tables.ActionGroups> ActionGroups { get; init; }
                public required IList<Tables.ActionGroupUsage_Slim> ActionGroupUsage_Slim { get; init; }
            }
        }

        public sealed partial class Context
        {
            public Outputs.Plans_GetActionGroup Plans_GetActionGroup(int? ActionGroup_Id)
            {
                var args = ArgFactory.Plans_GetActionGroup(ActionGroup_Id);
                using (var rdr = this.Execute("Plans_GetActionGroup", args, DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableActionGroups = DatabaseContext.ReadAndAdvance<Tables.ActionGroups>(rdr);
                    var tableActionGroupUsage_Slim = DatabaseContext.ReadAndAdvance<Tables.ActionGroupUsage_Slim>(rdr);
                    rdr.CopyOutputValues(args);
                    return new Outputs.Plans_GetActionGroup
                    {
                        ActionGroups = tableActionGroups,
                        ActionGroupUsage_Slim = tableActionGroupUsage_Slim
                    };
                }
            }

            public void Plans_UpdateActionGroup(int? ActionGroup_Id, string ActionGroup_Name, string ActionGroup_Description, string Predicate_Configuration, int? Server_Id, string Server_Variable_Name)
                => this.ExecuteNonQuery("Plans_UpdateSharedActionGroup", ArgFactory.Plans_UpdateActionGroup(ActionGroup_Id, ActionGroup_Name, ActionGroup_Description, Predicate_Configuration, Server_Id, Server_Variable_Name));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] Plans_GetActionGroup(int? ActionGroup_Id) =>
                [
                    new GenericDbParameter("@ActionGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ActionGroup_Id)
                ];

                public static GenericDbParameter[] Plans_UpdateActionGroup(int? ActionGroup_Id, string ActionGroup_Name, string ActionGroup_Description, string Predicate_Configuration, int? Server_Id, string Server_Variable_Name) =>
                [
                    new GenericDbParameter("@ActionGroup_Id", DbType.Int32, -1, ParameterDirection.Input, ActionGroup_Id),
                    new GenericDbParameter("@ActionGroup_Name", DbType.AnsiString, -1, ParameterDirection.Input, ActionGroup_Name),
                    new GenericDbParameter("@ActionGroup_Description", DbType.String, -1, ParameterDirection.Input, ActionGroup_Description),
                    new GenericDbParameter("@Predicate_Configuration", DbType.String, -1, ParameterDirection.Input, Predicate_Configuration),
                    new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id),
                    new GenericDbParameter("@Server_Variable_Name", DbType.AnsiString, -1, ParameterDirection.Input, Server_Variable_Name)
                ];
            }
        }
    }
}
