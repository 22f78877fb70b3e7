/*
 * Lists the build-scope variable declarations of an application, each paired with the value a
 * build schedule has set for it, and writes edited values back to that schedule.
 * GetVariablesInScope supplies the rows, GetVariableInfo turns each row and its setter control
 * into an info object, and UpdateVariables saves the collected values; all three override
 * VariableOverviewBase. Definitions are fetched only when ScheduleId is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a list of variable definitions and values in a pretty table with pretty colors.
    /// </summary>
    public sealed class ScheduledBuildVariableOverview : VariableOverviewBase
    {
        public ScheduledBuildVariableOverview()
        {
        }

        public int? ScheduleId { get; set; }

        protected override IEnumerable<EnumeratedVariable> GetVariablesInScope()
        {
            // This stays empty without a ScheduleId, so every declaration appears with no schedule
            // value.
            IEnumerable<BuildScheduleVariableDefinitions_Extended> definitions = Enumerable.Empty<BuildScheduleVariableDefinitions_Extended>();

            if (this.ScheduleId != null)
            {
                 definitions= StoredProcs.BuildSchedules_GetBuildSchedule(this.ScheduleId).Execute().BuildScheduleVariableDefinitions_Extended;
            }

            // GroupJoin acts as a left join on variable name, ignoring case: a declaration
            // "Target" matches a definition "TARGET". Only the first match is kept, and the
            // definition is null when nothing matches.
            return StoredProcs.Variables_GetVariableDeclarations(Data.Domains.VariableScope.Build, this.ApplicationId, null).Execute()
                .GroupJoin(
                    definitions,
                    vdec => vdec.Variable_Name,
                    vdef => vdef.Variable_Name,
                    (vdec, variables) => new EnumeratedVariableDefinition(vdec, variables.FirstOrDefault()),
                    StringComparer.OrdinalIgnoreCase)
                .OrderBy(v => v.Declaration.Variable_Name)
                .Cast<EnumeratedVariable>();
        }

        /// <summary>
        /// Only declaration data is copied; the schedule's current value is not carried into the
        /// info object.
        /// </summary>
        protected override VariableInfoBase GetVariableInfo(EnumeratedVariable variable, Control setter)
        {
            return new VariableDefinitionInfo
            {
                VariableDeclarationId = variable.Declaration.VariableDeclaration_Id,
                VariableName = variable.Declaration.Variable_Name,
                VariableSetter = setter,
                VariableScope = variable.Declaration.Scope_Code,
                DefaultValue = variable.Declaration.DefaultValue_Text
            };
        }

        protected override void UpdateVariables(IList<VariableInfoBase> variables)
        {
            foreach (var v in variables)
            {
                // An empty entry becomes null before it is stored. Every listed variable is
                // written, whether or not it changed.
                string value = Util.NullIf(v.GetVariableValue(false), string.Empty);
                // ScheduleId is passed as-is, so saving depends on the same schedule id that was
                // used for listing.
                StoredProcs.BuildSchedules_SetVariableDefinition(this.ScheduleId, v.VariableDeclarationId, value).Execute();
            }
        }

        private sealed class EnumeratedVariableDefinition : EnumeratedVariable
        {
            public EnumeratedVariableDefinition(VariableDeclarations declaration, BuildScheduleVariableDefinitions_Extended definition)
                : base(declaration)
            {
                this.Definition = definition;
            }

            public BuildScheduleVariableDefinitions_Extended Definition { get; private set; }

            public override string DefinitionValue
            {
                get
                {
                    // Null means the schedule has no value for this declaration.
                    if (this.Definition == null)
                        return null;
                    else
                        return this.Definition.Value_Text;
                }
            }
        }
        private sealed class VariableDefinitionInfo : VariableInfoBase
        {
            public int? ScheduledId { get; set; }
        }
    }
}
