using System.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class DB
{
    public static IList<Tables.VariableValueRenderers_Extended> VariableValueRenderers_GetVariableValueRenderers() => Context.Default.VariableValueRenderers_GetVariableValueRenderers().ToList();

    public sealed partial class Context
    {
        public IEnumerable<Tables.VariableValueRenderers_Extended> VariableValueRenderers_GetVariableValueRenderers() =>
            this.EnumerateTable<Tables.VariableValueRenderers_Extended>("VariableValueRenderers_GetVariableValueRenderers", []);
        public Task<IList<Tables.VariableValueRenderers_Extended>> VariableValueRenderers_GetVariableValueRenderersAsync() =>
            this.ExecuteTableAsync<Tables.VariableValueRenderers_Extended>("VariableValueRenderers_GetVariableValueRenderers", []);
        public Tables.VariableValueRenderers_Extended VariableValueRenderers_GetVariableValueRenderer(int? VariableValueRenderer_Id) =>
            this.ExecuteRow<Tables.VariableValueRenderers_Extended>("VariableValueRenderers_GetVariableValueRenderer", [RendererId(VariableValueRenderer_Id)]);
        public Task<Tables.VariableValueRenderers_Extended> VariableValueRenderers_GetVariableValueRendererAsync(int? VariableValueRenderer_Id) =>
            this.ExecuteRowAsync<Tables.VariableValueRenderers_Extended>("VariableValueRenderers_GetVariableValueRenderer", [RendererId(VariableValueRenderer_Id)]);
        /// <summary>Creates the renderer when no id is given, else rewrites the one with that id; returns its id.</summary>
        public Task<int?> VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync(string name, string render, int? applicationId, int? applicationGroupId, int? variableValueRendererId) =>
            this.ExecuteScalarAsync<int?>("VariableValueRenderers_CreateOrUpdateVariableValueRenderer",
            [
                new GenericDbParameter("@Variable_Name", DbType.AnsiString, 100, ParameterDirection.Input, name),
                new GenericDbParameter("@Render_Text", DbType.AnsiString, -1, ParameterDirection.Input, render),
                new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, applicationId),
                new GenericDbParameter("@ApplicationGroup_Id", DbType.Int32, -1, ParameterDirection.Input, applicationGroupId),
                RendererId(variableValueRendererId, ParameterDirection.InputOutput)
            ], 4);
        public Task VariableValueRenderers_DeleteVariableValueRendererAsync(int? VariableValueRenderer_Id) =>
            this.ExecuteNonQueryAsync("VariableValueRenderers_DeleteVariableValueRenderer", [RendererId(VariableValueRenderer_Id)]);

        private static GenericDbParameter RendererId(int? id, ParameterDirection direction = ParameterDirection.Input) => new("@VariableValueRenderer_Id", DbType.Int32, -1, direction, id);
    }
}
