using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The variables an application declares at a scope, as the server pickers offer them.
    /// </summary>
    public static partial class DB
    {
        public static IList<Tables.VariableDeclarations> Variables_GetVariableDeclarations(string Scope_Code, int? Application_Id, int? Environment_Id = null, string PipelineStage_Name = null)
            => Context.Default.Variables_GetVariableDeclarations(Scope_Code, Application_Id, Environment_Id, PipelineStage_Name).ToList();

        public sealed partial class Context
        {
            /// <summary>The declarations that match each argument given (a null one matches all), by name.</summary>
            public IEnumerable<Tables.VariableDeclarations> Variables_GetVariableDeclarations(string Scope_Code, int? Application_Id, int? Environment_Id = null, string PipelineStage_Name = null)
                => this.EnumerateTable<Tables.VariableDeclarations>(
                    "Variables_GetVariableDeclarations",
                    [
                        new("@Scope_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, Scope_Code),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new("@PipelineStage_Name", DbType.String, -1, ParameterDirection.Input, PipelineStage_Name)
                    ]);
        }
    }
}
