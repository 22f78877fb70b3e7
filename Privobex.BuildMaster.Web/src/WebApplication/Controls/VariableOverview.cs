/*
 * Lists the variables of one scope that resolve for the current combination of environment,
 * server, application group, application, deployable, release, build and execution, each paired
 * with the definition found for it. Saving walks the edited values and either deletes the existing
 * definition or creates or updates one for the context ids. GetVariableInfo records the definition
 * id so UpdateVariables can tell these cases apart.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a list of variable definitions and values in a pretty table with pretty colors.
    /// </summary>
    public sealed class VariableOverview : VariableOverviewBase
    {
        protected override System.Collections.Generic.IEnumerable<EnumeratedVariable> GetVariablesInScope()
        {
            // Copied into a local so the deferred query compares against the scope as it was when
            // this method ran, not when it is enumerated.
            string scope = this.VariableScope;
            return
                from v in Privobex.BuildMaster.Util.Variables.EnumerateVariables(this.EnvironmentId, this.ServerId, this.ApplicationGroupId, this.ApplicationId, this.DeployableId, this.ReleaseNumber, this.BuildNumber, this.ExecutionId)
                where v.Declaration.Scope_Code == scope
                orderby v.Name
                select new EnumeratedVariableDefinition(v.Declaration, v.Definition);
        }
        protected override VariableInfoBase GetVariableInfo(EnumeratedVariable variable, Control setter)
        {
            // The cast relies on every row coming from GetVariablesInScope in this class.
            var d = (EnumeratedVariableDefinition)variable;
            return new VariableDefinitionInfo
            {
                VariableDeclarationId = variable.Declaration.VariableDeclaration_Id,
                VariableDefinitionId = (d.Definition != null) ? (int?)d.Definition.VariableDefinition_Id : null,
                VariableName = variable.Declaration.Variable_Name,
                VariableSetter = setter,
                VariableScope = variable.Declaration.Scope_Code,
                DefaultValue = variable.Declaration.DefaultValue_Text
            };
        }
        protected override void UpdateVariables(System.Collections.Generic.IList<VariableInfoBase> variables)
        {
            // Cast throws InvalidCastException if the list holds info objects not built by
            // GetVariableInfo here.
            foreach (VariableDefinitionInfo v in variables.Cast<VariableDefinitionInfo>())
            {
                // An empty entry becomes null, which means "no value".
                string value = Util.NullIf(v.GetVariableValue(true), string.Empty);

                // There are three cases. With an existing definition and a cleared entry, the
                // definition is deleted. With any value, one is created or updated by variable
                // name for the context ids. With no definition and an empty entry, nothing is
                // written.
                if (v.VariableDefinitionId != null && value == null)
                {
                    StoredProcs.Variables_DeleteVariableDefinition(v.VariableDefinitionId).Execute();
                }
                else if (value != null)
                {
                    // The update is keyed by name and the environment, server, group, application
                    // and deployable ids, not by VariableDefinitionId.
                    DB.Variables_CreateOrUpdateVariableDefinition(v.VariableName, this.EnvironmentId, this.ServerId, this.ApplicationGroupId, this.ApplicationId, this.DeployableId, value, Privobex.Data.YNIndicator.No);
                }
            }
        }

        private sealed class EnumeratedVariableDefinition : EnumeratedVariable
        {
            public EnumeratedVariableDefinition(VariableDeclarations declaration, VariableDefinitions_Extended definition)
                : base(declaration)
            {
                this.Definition = definition;
            }

            public VariableDefinitions_Extended Definition { get; private set; }

            public override string DefinitionValue
            {
                get
                {
                    // Null means no definition was found, as opposed to a definition holding an
                    // empty value.
                    if (this.Definition == null)
                        return null;
                    else
                        return this.Definition.Value_Text;
                }
            }
        }
        private sealed class VariableDefinitionInfo : VariableInfoBase
        {
            public int? VariableDefinitionId { get; set; }
        }
    }
}
