using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions
{
    /// <summary>
    /// Copies every older system variable (variable definition) to a configuration variable at the same
    /// scope, and deletes the copied definitions when asked to.
    /// </summary>
    public sealed class MigrateVariablesExecution : GeneralExecution
    {
        [Persistent]
        public bool DeleteLegacyVariables { get; set; }

        public override Task ExecuteAsync(IGeneralExecutionContext context)
        {
            var definitions = DB.Variables_GetVariableDefinitions();
            foreach (var definition in definitions)
            {
                var parts = Util.Variables.ExtractVariableData(definition.Variable_Name, definition.Value_Text ?? string.Empty);
                DB.Variables_CreateOrUpdateVariable(
                    parts.Name.Name,
                    parts.VariableTypeCode,
                    parts.Value,
                    definition.Environment_Id,
                    null,
                    definition.Server_Id,
                    definition.ApplicationGroup_Id,
                    definition.Application_Id,
                    definition.Deployable_Id,
                    YNIndicator.No,
                    (YNIndicator)definition.ConvertExpressions_Indicator,
                    null
                );
                context.Log.LogInformation($"Migrated {Domains.VariableScope.GetName(definition.Scope_Code).ToLowerInvariant()} variable {definition.Variable_Name}.");

                if (this.DeleteLegacyVariables)
                    DB.Variables_DeleteVariableDefinition(definition.VariableDefinition_Id);
            }

            context.Log.LogInformation($"{definitions.Count} legacy variable(s) migrated" + (this.DeleteLegacyVariables ? " and deleted." : "."));
            return Task.CompletedTask;
        }
    }
}
