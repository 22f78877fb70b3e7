/*
 * Pairs a parsed variable name with its renderer database row and exposes the row's render text
 * and id; the row is kept by reference and read on each access.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Variables
{
    public sealed class VariableValueRenderer
    {
        private readonly Data.Tables.VariableValueRenderers_Extended rendererData;
        public VariableValueRenderer(RuntimeVariableName name, Data.Tables.VariableValueRenderers_Extended data)
        {
            this.VariableName = name;
            this.rendererData = data;
        }

        public RuntimeVariableName VariableName { get; }
        public string RenderExpression => this.rendererData.Render_Text;
        public int Id => this.rendererData.VariableValueRenderer_Id;
    }
}
