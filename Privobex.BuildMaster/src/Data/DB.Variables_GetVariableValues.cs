using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// For each name, the most specific scalar value visible from the scope, as text (the older
        /// lookup the standard evaluation context reads).
        /// </summary>
        public static IList<Variable_Values> Variables_GetVariableValues(int? environment_Id, int? serverRole_Id, int? server_Id, int? applicationGroup_Id, int? application_Id, int? deployable_Id, string release_Number, string build_Number, int? promotion_Id, int? execution_Id)
        {
            return Context.Default.Variables_GetVariableValues(environment_Id, serverRole_Id, server_Id, applicationGroup_Id, application_Id, deployable_Id, release_Number, build_Number, promotion_Id, execution_Id).ToList();
        }

        public sealed partial class Context
        {
            public IEnumerable<Variable_Values> Variables_GetVariableValues(int? Environment_Id, int? ServerRole_Id, int? Server_Id, int? ApplicationGroup_Id, int? Application_Id, int? Deployable_Id, string Release_Number, string Build_Number, int? Promotion_Id, int? Execution_Id)
            {
                return EnumerateTable<Variable_Values>("Variables_GetVariableValues", new[]
                {
                    new GenericDbParameter("@Environment_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Environment_Id),
                    new GenericDbParameter("@ServerRole_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ServerRole_Id),
                    new GenericDbParameter("@Server_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Server_Id),
                    new GenericDbParameter("@ApplicationGroup_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, ApplicationGroup_Id),
                    new GenericDbParameter("@Application_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Application_Id),
                    new GenericDbParameter("@Deployable_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Deployable_Id),
                    new GenericDbParameter("@Release_Number", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, Release_Number),
                    new GenericDbParameter("@Build_Number", System.Data.DbType.AnsiString, -1, System.Data.ParameterDirection.Input, Build_Number),
                    new GenericDbParameter("@Promotion_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Promotion_Id),
                    new GenericDbParameter("@Execution_Id", System.Data.DbType.Int32, -1, System.Data.ParameterDirection.Input, Execution_Id),
                });
            }

            /// <summary>The build's variables under the older name (builds were packages).</summary>
            public IEnumerable<Tables.BuildVariables> Variables_GetPackageVariables(int? Build_Id) => this.Variables_GetBuildVariables(Build_Id);
        }
    }
}
