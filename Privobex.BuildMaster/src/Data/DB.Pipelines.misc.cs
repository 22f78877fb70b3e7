using System.Data;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The older pipelines stored in the Pipelines table, created.
    /// </summary>
    public static partial class DB
    {
        public static int? Pipelines_CreatePipeline(string Pipeline_Name, int? Application_Id, string Pipeline_Configuration) => Context.Default.Pipelines_CreatePipeline(Pipeline_Name, Application_Id, Pipeline_Configuration);

        public sealed partial class Context
        {
            /// <summary>Adds a pipeline (persisted-object XML) and returns its id.</summary>
            public int? Pipelines_CreatePipeline(string Pipeline_Name, int? Application_Id, string Pipeline_Configuration, int? Pipeline_Id = null)
                => this.ExecuteScalar<int?>(
                    "Pipelines_CreatePipeline",
                    [
                        new("@Pipeline_Name", DbType.AnsiString, 255, ParameterDirection.Input, Pipeline_Name),
                        new("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new("@Pipeline_Configuration", DbType.Xml, -1, ParameterDirection.Input, Pipeline_Configuration),
                        new("@Pipeline_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Pipeline_Id)
                    ],
                    3
                );
        }
    }
}
