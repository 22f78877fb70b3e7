using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    public static IList<Tables.SetupTemplates> SetupTemplates_GetSetupTemplates() => Context.Default.SetupTemplates_GetSetupTemplates().ToList();
    public static Tables.SetupTemplates SetupTemplates_GetSetupTemplateByName(string SetupTemplate_Name) => Context.Default.SetupTemplates_GetSetupTemplateByName(SetupTemplate_Name);
    public static int? SetupTemplates_CreateOrUpdateSetupTemplate(string SetupTemplate_Name, string SetupTemplate_Configuration, bool isBuiltIn, int? setupTemplate_Id) => Context.Default.SetupTemplates_CreateOrUpdateSetupTemplate(SetupTemplate_Name, SetupTemplate_Configuration, isBuiltIn, setupTemplate_Id);
    public static void SetupTemplates_DeleteSetupTemplate(int? SetupTemplate_Id) => Context.Default.SetupTemplates_DeleteSetupTemplate(SetupTemplate_Id);

    public sealed partial class Context
    {
        public IEnumerable<Tables.SetupTemplates> SetupTemplates_GetSetupTemplates() => this.EnumerateTable<Tables.SetupTemplates>("SetupTemplates_GetSetupTemplates", []);
        public Tables.SetupTemplates SetupTemplates_GetSetupTemplateByName(string SetupTemplate_Name) =>
            this.ExecuteRow<Tables.SetupTemplates>("SetupTemplates_GetSetupTemplateByName", [Name(SetupTemplate_Name)]);
        public Task<Tables.SetupTemplates> SetupTemplates_GetSetupTemplateByNameAsync(string SetupTemplate_Name) =>
            this.ExecuteRowAsync<Tables.SetupTemplates>("SetupTemplates_GetSetupTemplateByName", [Name(SetupTemplate_Name)]);
        /// <summary>Creates the template when no id is given, else rewrites the one with that id; returns its id.</summary>
        public int? SetupTemplates_CreateOrUpdateSetupTemplate(string SetupTemplate_Name, string SetupTemplate_Configuration, bool isBuiltIn, int? setupTemplate_Id) =>
            this.ExecuteScalar<int?>("SetupTemplates_CreateOrUpdateSetupTemplate", CreateOrUpdateArgs(SetupTemplate_Name, SetupTemplate_Configuration, isBuiltIn, setupTemplate_Id), 3);
        public Task<int?> SetupTemplates_CreateOrUpdateSetupTemplateAsync(string SetupTemplate_Name, string SetupTemplate_Configuration, bool isBuiltIn, int? setupTemplate_Id) =>
            this.ExecuteScalarAsync<int?>("SetupTemplates_CreateOrUpdateSetupTemplate", CreateOrUpdateArgs(SetupTemplate_Name, SetupTemplate_Configuration, isBuiltIn, setupTemplate_Id), 3);
        public void SetupTemplates_DeleteSetupTemplate(int? SetupTemplate_Id) =>
            this.ExecuteNonQuery("SetupTemplates_DeleteSetupTemplate", [new GenericDbParameter("@SetupTemplate_Id", DbType.Int32, -1, ParameterDirection.Input, SetupTemplate_Id)]);

        private static GenericDbParameter Name(string name) => new("@SetupTemplate_Name", DbType.AnsiString, 100, ParameterDirection.Input, name);
        private static GenericDbParameter[] CreateOrUpdateArgs(string name, string configuration, bool isBuiltIn, int? id) =>
        [
            Name(name),
            new GenericDbParameter("@SetupTemplate_Configuration", DbType.Xml, -1, ParameterDirection.Input, configuration),
            new GenericDbParameter("@BuiltIn_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, (YNIndicator)isBuiltIn),
            new GenericDbParameter("@SetupTemplate_Id", DbType.Int32, -1, ParameterDirection.InputOutput, id)
        ];
    }
}
