using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The older system variables (variable definitions), as the older variable pages and the variable
    /// migration read and save them.
    /// </summary>
    public static partial class DB
    {
        /// <summary>The definition with the id, or null.</summary>
        public static Tables.VariableDefinitions_Extended Variables_GetVariableDefinition(int? VariableDefinition_Id)
            => Context.Default.Variables_GetVariableDefinition(VariableDefinition_Id).FirstOrDefault();

        /// <summary>Every definition, by name.</summary>
        public static IList<Tables.VariableDefinitions_Extended> Variables_GetVariableDefinitions() => Context.Default.Variables_GetVariableDefinitions().ToList();

        /// <summary>Sets the value of the name at the scope the ids give (none: global); returns the definition's id.</summary>
        public static int? Variables_CreateOrUpdateVariableDefinition(string variableName, int? environmentId = null, int? serverId = null, int? applicationGroupId = null,
            int? applicationId = null, int? deployableId = null, string value = null, YNIndicator? convertExpressions = null)
            => Context.Default.Variables_CreateOrUpdateVariableDefinition(variableName, environmentId, serverId, applicationGroupId, applicationId, deployableId, value, convertExpressions);

        public static void Variables_DeleteVariableDefinition(int? VariableDefinition_Id) => Context.Default.Variables_DeleteVariableDefinition(VariableDefinition_Id);

        public sealed partial class Context
        {
            public IEnumerable<Tables.VariableDefinitions_Extended> Variables_GetVariableDefinition(int? VariableDefinition_Id)
                => this.EnumerateTable<Tables.VariableDefinitions_Extended>("Variables_GetVariableDefinition", [new("@VariableDefinition_Id", DbType.Int32, 0, ParameterDirection.Input, VariableDefinition_Id)]);

            public IEnumerable<Tables.VariableDefinitions_Extended> Variables_GetVariableDefinitions()
                => this.EnumerateTable<Tables.VariableDefinitions_Extended>("Variables_GetVariableDefinitions", []);

            public int? Variables_CreateOrUpdateVariableDefinition(string variableName, int? environmentId, int? serverId, int? applicationGroupId, int? applicationId, int? deployableId, string value, YNIndicator? convertExpressions)
                => this.ExecuteScalar<int?>("Variables_CreateOrUpdateVariableDefinition",
                [
                    new GenericDbParameter("@VariableDefinition_Id", DbType.Int32, -1, ParameterDirection.InputOutput, null),
                    new GenericDbParameter("@Variable_Name", DbType.String, -1, ParameterDirection.Input, variableName),
                    new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, environmentId),
                    new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, serverId),
                    new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, applicationGroupId),
                    new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, applicationId),
                    new GenericDbParameter("@Deployable_Id", DbType.Int32, -1, ParameterDirection.Input, deployableId),
                    new GenericDbParameter("@Value_Text", DbType.String, -1, ParameterDirection.Input, value),
                    new GenericDbParameter("@ConvertExpressions_Indicator", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, convertExpressions),
                ], 0);

            public void Variables_DeleteVariableDefinition(int? VariableDefinition_Id)
                => this.ExecuteNonQuery("Variables_DeleteVariableDefinition", [new("@VariableDefinition_Id", DbType.Int32, 0, ParameterDirection.Input, VariableDefinition_Id)]);
        }
    }
}
