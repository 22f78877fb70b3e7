using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The older pages' script assets and text templates (named files, global or of one application),
    /// and the older issue tracker settings of an application.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.ScriptAssets> ScriptAssets_GetScripts(int? Application_Id = null) => Context.Default.ScriptAssets_GetScripts(Application_Id).ToList();
        public static Tables.ScriptAssets ScriptAssets_GetScript(int? ScriptAsset_Id) => Context.Default.ScriptAssets_GetScript(ScriptAsset_Id);
        public static Tables.ScriptAssets ScriptAssets_GetScriptByName(string ScriptAsset_Name, int? Application_Id) => Context.Default.ScriptAssets_GetScriptByName(ScriptAsset_Name, Application_Id);
        public static int? ScriptAssets_CreateOrUpdateScript(string ScriptAsset_Name, int? Application_Id, byte[] Script_Text, string Description_Text = null, string ScriptType_Code = null, int? ScriptAsset_Id = null)
            => Context.Default.ScriptAssets_CreateOrUpdateScript(ScriptAsset_Name, Application_Id, Script_Text, Description_Text, ScriptType_Code, ScriptAsset_Id);
        public static IList<Tables.TextTemplates> TextTemplates_GetTemplates(int? Application_Id) => Context.Default.TextTemplates_GetTemplates(Application_Id).ToList();
        public static Tables.TextTemplates TextTemplates_GetTemplate(int? TextTemplate_Id) => Context.Default.TextTemplates_GetTemplate(TextTemplate_Id);
        public static void Applications_SetIssueTracker(int? Application_Id, int? IssueTracking_Provider_Id, string IssueTracking_CategoryIdList_Text, string IssueTracking_Filter_Configuration, YNIndicator? IssueTracking_AllowBuildMasterIssues_Indicator = null)
            => Context.Default.Applications_SetIssueTracker(Application_Id, IssueTracking_Provider_Id, IssueTracking_CategoryIdList_Text, IssueTracking_Filter_Configuration, IssueTracking_AllowBuildMasterIssues_Indicator);

        public sealed partial class Context
        {
            public IEnumerable<Tables.ScriptAssets> ScriptAssets_GetScripts(int? Application_Id)
                => this.EnumerateTable<Tables.ScriptAssets>("ScriptAssets_GetScripts", ArgFactory.ScriptAssets_GetScripts(Application_Id));

            public Tables.ScriptAssets ScriptAssets_GetScript(int? ScriptAsset_Id)
                => this.ExecuteRow<Tables.ScriptAssets>("ScriptAssets_GetScript", ArgFactory.ScriptAssets_GetScript(ScriptAsset_Id));

            public Tables.ScriptAssets ScriptAssets_GetScriptByName(string ScriptAsset_Name, int? Application_Id)
                => this.ExecuteRow<Tables.ScriptAssets>("ScriptAssets_GetScriptByName", ArgFactory.ScriptAssets_GetScriptByName(ScriptAsset_Name, Application_Id));

            /// <summary>Returns the id of the script created or updated.</summary>
            public int? ScriptAssets_CreateOrUpdateScript(string ScriptAsset_Name, int? Application_Id, byte[] Script_Text, string Description_Text, string ScriptType_Code, int? ScriptAsset_Id)
                => this.ExecuteScalar<int?>("ScriptAssets_CreateOrUpdateScript", ArgFactory.ScriptAssets_CreateOrUpdateScript(ScriptAsset_Name, Application_Id, Script_Text, Description_Text, ScriptType_Code, ScriptAsset_Id), 5);

            public Task<int?> ScriptAssets_CreateOrUpdateScriptAsync(string ScriptAsset_Name, int? Application_Id, byte[] Script_Text, string Description_Text, string ScriptType_Code, int? ScriptAsset_Id)
                => this.ExecuteScalarAsync<int?>("ScriptAssets_CreateOrUpdateScript", ArgFactory.ScriptAssets_CreateOrUpdateScript(ScriptAsset_Name, Application_Id, Script_Text, Description_Text, ScriptType_Code, ScriptAsset_Id), 5);

            public Task ScriptAssets_DeleteScriptAsync(int? ScriptAsset_Id)
                => this.ExecuteNonQueryAsync("ScriptAssets_DeleteScript", ArgFactory.ScriptAssets_GetScript(ScriptAsset_Id));

            public IEnumerable<Tables.TextTemplates> TextTemplates_GetTemplates(int? Application_Id)
                => this.EnumerateTable<Tables.TextTemplates>("TextTemplates_GetTemplates", ArgFactory.ScriptAssets_GetScripts(Application_Id));

            public Tables.TextTemplates TextTemplates_GetTemplate(int? TextTemplate_Id)
                => this.ExecuteRow<Tables.TextTemplates>("TextTemplates_GetTemplate", ArgFactory.TextTemplates_GetTemplate(TextTemplate_Id));

            public Task TextTemplates_DeleteTemplateAsync(int? TextTemplate_Id)
                => this.ExecuteNonQueryAsync("TextTemplates_DeleteTemplate", ArgFactory.TextTemplates_GetTemplate(TextTemplate_Id));

            public void Applications_SetIssueTracker(int? Application_Id, int? IssueTracking_Provider_Id, string IssueTracking_CategoryIdList_Text, string IssueTracking_Filter_Configuration, YNIndicator? IssueTracking_AllowBuildMasterIssues_Indicator)
                => this.ExecuteNonQuery("Applications_SetIssueTracker", ArgFactory.Applications_SetIssueTracker(Application_Id, IssueTracking_Provider_Id, IssueTracking_CategoryIdList_Text, IssueTracking_Filter_Configuration, IssueTracking_AllowBuildMasterIssues_Indicator));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] ScriptAssets_GetScripts(int? Application_Id) =>
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                ];

                public static GenericDbParameter[] ScriptAssets_GetScript(int? ScriptAsset_Id) =>
                [
                    new GenericDbParameter("@ScriptAsset_Id", DbType.Int32, -1, ParameterDirection.Input, ScriptAsset_Id)
                ];

                public static GenericDbParameter[] ScriptAssets_GetScriptByName(string ScriptAsset_Name, int? Application_Id) =>
                [
                    new GenericDbParameter("@ScriptAsset_Name", DbType.String, 200, ParameterDirection.Input, ScriptAsset_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                ];

                public static GenericDbParameter[] ScriptAssets_CreateOrUpdateScript(string ScriptAsset_Name, int? Application_Id, byte[] Script_Text, string Description_Text, string ScriptType_Code, int? ScriptAsset_Id) =>
                [
                    new GenericDbParameter("@ScriptAsset_Name", DbType.String, 200, ParameterDirection.Input, ScriptAsset_Name),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Script_Text", DbType.Binary, -1, ParameterDirection.Input, Script_Text),
                    new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                    new GenericDbParameter("@ScriptType_Code", DbType.AnsiString, 50, ParameterDirection.Input, ScriptType_Code),
                    new GenericDbParameter("@ScriptAsset_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ScriptAsset_Id)
                ];

                public static GenericDbParameter[] TextTemplates_GetTemplate(int? TextTemplate_Id) =>
                [
                    new GenericDbParameter("@TextTemplate_Id", DbType.Int32, -1, ParameterDirection.Input, TextTemplate_Id)
                ];

                public static GenericDbParameter[] Applications_SetIssueTracker(int? Application_Id, int? IssueTracking_Provider_Id, string IssueTracking_CategoryIdList_Text, string IssueTracking_Filter_Configuration, YNIndicator? IssueTracking_AllowBuildMasterIssues_Indicator) =>
                [
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@IssueTracking_Provider_Id", DbType.Int32, -1, ParameterDirection.Input, IssueTracking_Provider_Id),
                    new GenericDbParameter("@IssueTracking_CategoryIdList_Text", DbType.String, -1, ParameterDirection.Input, IssueTracking_CategoryIdList_Text),
                    new GenericDbParameter("@IssueTracking_Filter_Configuration", DbType.String, -1, ParameterDirection.Input, IssueTracking_Filter_Configuration),
                    new GenericDbParameter("@IssueTracking_AllowBuildMasterIssues_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, IssueTracking_AllowBuildMasterIssues_Indicator)
                ];
            }
        }
    }
}
