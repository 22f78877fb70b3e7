namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Older calls of the application, release template and variable pages, joined to the current wrappers.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The deployable with the id (an empty list when there is none).</summary>
        public static IList<Tables.Deployables> Applications_GetDeployable(int? Deployable_Id)
            => Context.Default.Applications_GetDeployables(null).Where(d => d.Deployable_Id == Deployable_Id).ToList();

        public static int? Variables_CreateOrUpdateVariable(string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, int? Environment_Id, int? ServerRole_Id, int? Server_Id, int? ApplicationGroup_Id, int? Application_Id, int? Deployable_Id, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator, int? Variable_Id)
            => Context.Default.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Deployable_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);

        /// <summary>Every active application (the older search with no filter).</summary>
        public static IList<Tables.Applications_Extended> Applications_SearchApplications()
            => Context.Default.Applications_GetApplications(null).ToList();

        /// <summary>The older call with a deployable (null for none).</summary>
        public static int? DatabaseChangeScripts_CreateOrUpdateChangeScript(int? applicationId, string releaseNumber, int? deployableId, string scriptName, string scriptText, bool activeIndicator, int? changeScriptId)
            => StoredProcs.DatabaseChangeScripts_CreateNewChangeScript(applicationId, releaseNumber, deployableId, scriptName, scriptText, activeIndicator ? "Y" : "N", changeScriptId).Execute();

        public sealed partial class Context
        {
            /// <summary>
            /// The older call with a deployable scope: variables have no deployable scope in the schema,
            /// so only an unscoped (null) deployable is written.
            /// </summary>
            public int? Variables_CreateOrUpdateVariable(string Variable_Name, string ValueType_Code, Privobex.Data.VarBinaryInput Variable_Value, int? Environment_Id, int? ServerRole_Id, int? Server_Id, int? ApplicationGroup_Id, int? Application_Id, int? Deployable_Id, Privobex.Data.YNIndicator? Sensitive_Indicator, Privobex.Data.YNIndicator? EvaluateVariables_Indicator, int? Variable_Id)
            {
                if (Deployable_Id != null)
                    throw new NotSupportedException("Variables scoped to a deployable are not in the schema.");
                return this.Variables_CreateOrUpdateVariable(Variable_Name, ValueType_Code, Variable_Value, Environment_Id, ServerRole_Id, Server_Id, ApplicationGroup_Id, Application_Id, Sensitive_Indicator, EvaluateVariables_Indicator, Variable_Id);
            }
        }
    }
}
