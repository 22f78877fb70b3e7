using System.Data;
using System.Linq;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The legacy script library: scripts of a script type, their versions, parameters and ambient
    /// variables.
    /// </summary>
    public static partial class DB
    {
        public static Outputs.Scripts_GetScript Scripts_GetScript(int? Script_Id) => Context.Default.Scripts_GetScript(Script_Id);
        public static IList<Tables.Scripts_Extended> Scripts_GetScripts(string ScriptType_Code, string IncludeInactive_Indicator)
            => Context.Default.Scripts_GetScripts(ScriptType_Code, IncludeInactive_Indicator == null ? null : (YNIndicator)IncludeInactive_Indicator).ToList();
        public static int? Scripts_CreateOrUpdateScript(int? Script_Id, string Script_Name, string Description_Text, string ScriptType_Code, YNIndicator? Active_Indicator, YNIndicator? AutoSync_Indicator)
            => Context.Default.Scripts_CreateOrUpdateScript(Script_Id, Script_Name, Description_Text, ScriptType_Code, Active_Indicator, AutoSync_Indicator);
        public static void Scripts_CreateVersion(int? Version_Number, int? Script_Id, byte[] Script_Bytes) => Context.Default.Scripts_CreateVersion(Version_Number, Script_Id, Script_Bytes);
        public static void Scripts_CreateOrUpdateParameter(int? Script_Id, string Parameter_Name, string ParameterType_Code, string DefaultValue_Text, string Description_Text)
            => Context.Default.Scripts_CreateOrUpdateParameter(Script_Id, Parameter_Name, ParameterType_Code, DefaultValue_Text, Description_Text);
        public static void Scripts_CreateOrUpdateVariable(int? Script_Id, string ScriptVariable_Name, string Value_Text) => Context.Default.Scripts_CreateOrUpdateVariable(Script_Id, ScriptVariable_Name, Value_Text);
        public static void Scripts_DeleteParameter(int? Script_Id, string Parameter_Name) => Context.Default.Scripts_DeleteParameter(Script_Id, Parameter_Name);
        public static void Scripts_DeleteVariable(int? Script_Id, string ScriptVariable_Name) => Context.Default.Scripts_DeleteVariable(Script_Id, ScriptVariable_Name);
        public static void Scripts_DeleteScript(int? Script_Id) => Context.Default.Scripts_DeleteScript(Script_Id);

        public static partial class Outputs
        {
            /// <summary>The script (no row when there is none), then its parameters, then its ambient variables.</summary>
            public sealed class Scripts_GetScript
            {
                public required IList<Tables.Scripts_Extended> Scripts_Extended { get; init; }
                public required IList<Tables.ScriptParameters> ScriptParameters { get; init; }
                public required IList<Tables.ScriptVariables> ScriptVariables { get; init; }
            }
        }

        public sealed partial class Context
        {
            public Outputs.Scripts_GetScript Scripts_GetScript(int? Script_Id)
            {
                using (var rdr = this.Execute("Scripts_GetScript", ArgFactory.Scripts_GetScript(Script_Id), DatabaseCommandReturnType.MultipleResultSets))
                {
                    var tableScripts_Extended = DatabaseContext.ReadAndAdvance<Tables.Scripts_Extended>(rdr);
                    var tableScriptParameters = DatabaseContext.ReadAndAdvance<Tables.ScriptParameters>(rdr);
                    var tableScriptVariables = DatabaseContext.ReadAndAdvance<Tables.ScriptVariables>(rdr);
                    return new Outputs.Scripts_GetScript
                    {
                        Scripts_Extended = tableScripts_Extended,
                        ScriptParameters = tableScriptParameters,
                        ScriptVariables = tableScriptVariables
                    };
                }
            }

            public IEnumerable<Tables.Scripts_Extended> Scripts_GetScripts(string ScriptType_Code, YNIndicator? IncludeInactive_Indicator)
                => this.EnumerateTable<Tables.Scripts_Extended>("Scripts_GetScripts", ArgFactory.Scripts_GetScripts(ScriptType_Code, IncludeInactive_Indicator));

            /// <summary>Returns the id of the script created or updated.</summary>
            public int? Scripts_CreateOrUpdateScript(int? Script_Id, string Script_Name, string Description_Text, string ScriptType_Code, YNIndicator? Active_Indicator, YNIndicator? AutoSync_Indicator)
                => this.ExecuteScalar<int?>("Scripts_CreateOrUpdateScript", ArgFactory.Scripts_CreateOrUpdateScript(Script_Id, Script_Name, Description_Text, ScriptType_Code, Active_Indicator, AutoSync_Indicator), 0);

            public void Scripts_CreateVersion(int? Version_Number, int? Script_Id, byte[] Script_Bytes)
                => this.ExecuteNonQuery("Scripts_CreateVersion", ArgFactory.Scripts_CreateVersion(Version_Number, Script_Id, Script_Bytes));

            public void Scripts_CreateOrUpdateParameter(int? Script_Id, string Parameter_Name, string ParameterType_Code, string DefaultValue_Text, string Description_Text)
                => this.ExecuteNonQuery("Scripts_CreateOrUpdateParameter", ArgFactory.Scripts_CreateOrUpdateParameter(Script_Id, Parameter_Name, ParameterType_Code, DefaultValue_Text, Description_Text));

            public void Scripts_CreateOrUpdateVariable(int? Script_Id, string ScriptVariable_Name, string Value_Text)
                => this.ExecuteNonQuery("Scripts_CreateOrUpdateVariable", ArgFactory.Scripts_CreateOrUpdateVariable(Script_Id, ScriptVariable_Name, Value_Text));

            public void Scripts_DeleteParameter(int? Script_Id, string Parameter_Name)
                => this.ExecuteNonQuery("Scripts_DeleteParameter", ArgFactory.Scripts_DeleteParameter(Script_Id, Parameter_Name));

            public void Scripts_DeleteVariable(int? Script_Id, string ScriptVariable_Name)
                => this.ExecuteNonQuery("Scripts_DeleteVariable", ArgFactory.Scripts_DeleteVariable(Script_Id, ScriptVariable_Name));

            public void Scripts_DeleteScript(int? Script_Id)
                => this.ExecuteNonQuery("Scripts_DeleteScript", ArgFactory.Scripts_GetScript(Script_Id));

            private static partial class ArgFactory
            {
                public static GenericDbParameter[] Scripts_GetScript(int? Script_Id) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id)
                ];

                public static GenericDbParameter[] Scripts_GetScripts(string ScriptType_Code, YNIndicator? IncludeInactive_Indicator) =>
                [
                    new GenericDbParameter("@ScriptType_Code", DbType.AnsiString, 50, ParameterDirection.Input, ScriptType_Code),
                    new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, IncludeInactive_Indicator)
                ];

                public static GenericDbParameter[] Scripts_CreateOrUpdateScript(int? Script_Id, string Script_Name, string Description_Text, string ScriptType_Code, YNIndicator? Active_Indicator, YNIndicator? AutoSync_Indicator) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Script_Id),
                    new GenericDbParameter("@Script_Name", DbType.String, 50, ParameterDirection.Input, Script_Name),
                    new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                    new GenericDbParameter("@ScriptType_Code", DbType.AnsiString, 50, ParameterDirection.Input, ScriptType_Code),
                    new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Active_Indicator),
                    new GenericDbParameter("@AutoSync_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, AutoSync_Indicator)
                ];

                public static GenericDbParameter[] Scripts_CreateVersion(int? Version_Number, int? Script_Id, byte[] Script_Bytes) =>
                [
                    new GenericDbParameter("@Version_Number", DbType.Int32, -1, ParameterDirection.Input, Version_Number),
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    new GenericDbParameter("@Script_Bytes", DbType.Binary, -1, ParameterDirection.Input, Script_Bytes)
                ];

                public static GenericDbParameter[] Scripts_CreateOrUpdateParameter(int? Script_Id, string Parameter_Name, string ParameterType_Code, string DefaultValue_Text, string Description_Text) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    new GenericDbParameter("@Parameter_Name", DbType.String, 100, ParameterDirection.Input, Parameter_Name),
                    new GenericDbParameter("@ParameterType_Code", DbType.AnsiString, 10, ParameterDirection.Input, ParameterType_Code),
                    new GenericDbParameter("@DefaultValue_Text", DbType.String, -1, ParameterDirection.Input, DefaultValue_Text),
                    new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text)
                ];

                public static GenericDbParameter[] Scripts_CreateOrUpdateVariable(int? Script_Id, string ScriptVariable_Name, string Value_Text) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    new GenericDbParameter("@ScriptVariable_Name", DbType.String, 100, ParameterDirection.Input, ScriptVariable_Name),
                    new GenericDbParameter("@Value_Text", DbType.String, -1, ParameterDirection.Input, Value_Text)
                ];

                public static GenericDbParameter[] Scripts_DeleteParameter(int? Script_Id, string Parameter_Name) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    new GenericDbParameter("@Parameter_Name", DbType.String, 100, ParameterDirection.Input, Parameter_Name)
                ];

                public static GenericDbParameter[] Scripts_DeleteVariable(int? Script_Id, string ScriptVariable_Name) =>
                [
                    new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    new GenericDbParameter("@ScriptVariable_Name", DbType.String, 100, ParameterDirection.Input, ScriptVariable_Name)
                ];
            }
        }
    }
}
