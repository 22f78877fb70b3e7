/*
 * Converts a stored deployment plan into an execution-engine statement tree. ImportPlan loads the
 * plan's action groups and actions with one stored procedure call, matches actions to groups by
 * group id, and orders both by their sequence numbers. It then hands each group to
 * ImportActionGroup, which wraps every action from ImportAction in optional failure-handling,
 * server-context and inactive layers before adding the group's own layers. ImportAction turns one
 * specific variable-setting action into a variable assignment and every other action into a
 * generic "legacy_action" that carries its configuration XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.StoredProcedures;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Data;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster
{
    public static class PlanImporter
    {
        public static ScopedStatementBlock ImportPlan(int planId)
        {
            var q = StoredProcs.Plans_GetDeploymentPlan(planId).Execute();

            // GroupJoin keeps groups that have no actions, pairing them with an empty sequence, so
            // they still yield a group statement.
            var actionGroups = q.DeploymentPlanActionGroups_Extended
                .GroupJoin(
                    q.ActionGroupActions_Extended,
                    g => g.ActionGroup_Id,
                    a => a.ActionGroup_Id,
                    (g, actions) => new { g, actions }
                )
                .OrderBy(a => a.g.DeploymentPlanActionGroup_Sequence)
                .Select(a => new { group = a.g, actions = a.actions.OrderBy(b => b.Action_Sequence) });

            var result = new List<Privobex.ExecutionEngine.Statement>();
            foreach (var activity in actionGroups)
            {
                result.Add(ImportActionGroup(activity.group, activity.actions));
            }

            return new ScopedStatementBlock(result);
        }

        private static Statement ImportActionGroup(DeploymentPlanActionGroups_Extended group, IEnumerable<ActionGroupActions_Extended> actions)
        {
            var groupStatements = new List<Statement>();
            foreach (var actionConfig in actions)
            {
                var stmt = ImportAction(actionConfig);

                // A failure-handling block is added when any of retries, warn-on-failure or
                // resume-next is set. Warn-on-failure wins over resume-next, and with only retries
                // set, onFailure stays null.
                if ((YNIndicator)(actionConfig.Retry_Count > 0) || actionConfig.LogFailureAsWarning_Indicator || actionConfig.ResumeNextOnFailure_Indicator)
                {
                    ScopedStatementBlock onFailure = null;
                    if (actionConfig.LogFailureAsWarning_Indicator)
                        onFailure = new ScopedStatementBlock(Statement.Warn());
                    else if (actionConfig.ResumeNextOnFailure_Indicator)
                        onFailure = new ScopedStatementBlock();

                    stmt = Statement.Block(new ScopedStatementBlock(stmt), onFailure, actionConfig.Retry_Count);
                }

                // A server context is added only when the action's server differs from its
                // group's. An explicit server id is compared by id; otherwise a non-empty variable
                // name is compared by name. An action that matches the group's server therefore
                // gets no extra layer.
                if ((actionConfig.Server_Id != null && (actionConfig.Server_Id != group.Server_Id))
                    || (actionConfig.Server_Id == null && !string.IsNullOrEmpty(actionConfig.Server_Variable_Name) && actionConfig.Server_Variable_Name != group.Server_Variable_Name))
                {
                    stmt = Statement.SetContext("server", PrivobexLib.Util.CoalesceStr(actionConfig.Server_Name, actionConfig.Server_Variable_Name), new ScopedStatementBlock(stmt));
                }

                // Inactive actions stay in the tree but are wrapped in a predicate statement built
                // from Predicate.True("false").
                if (!actionConfig.Active_Indicator)
                {
                    Predicate predicate = Predicate.True("false");
                    stmt = Statement.Predicate(predicate, new ScopedStatementBlock(stmt));
                }

                groupStatements.Add(stmt);
            }

            var groupContents = new ScopedStatementBlock(groupStatements);

            // The group statement is built from the inside out: server context first, then
            // deployable context, then the inactive predicate. Each layer wraps the previous
            // statement if one exists, or the raw contents otherwise.
            Statement groupStmt = null;
            if (group.Server_Id != null || !string.IsNullOrEmpty(group.Server_Variable_Name))
            {
                groupStmt = Statement.SetContext("server", PrivobexLib.Util.CoalesceStr(group.Server_Name, group.Server_Variable_Name), groupContents);
            }

            if (!string.IsNullOrEmpty(group.Deployable_Name))
            {
                groupStmt = Statement.SetContext("deployable", group.Deployable_Name, groupStmt != null ? new ScopedStatementBlock(groupStmt) : groupContents);
            }

            // An active group with no context layers still gets a plain block, so groupStmt is
            // never null when its description is set below.
            if (group.Active_Indicator)
            {
                groupStmt = groupStmt ?? Statement.Block(groupContents);
            }
            else
            {
                groupStmt = Statement.Predicate(Predicate.True("false"), groupStmt != null ? new ScopedStatementBlock(groupStmt) : groupContents);
            }

            if (!string.IsNullOrWhiteSpace(group.ActionGroup_Name) || !string.IsNullOrWhiteSpace(group.ActionGroup_Description))
            {
                // Name and description are joined with a newline even if one of them is blank. For
                // example, name "Deploy" with no description gives "Deploy\n".
                groupStmt.Description = string.Concat(group.ActionGroup_Name, "\n", group.ActionGroup_Description);
            }
            return groupStmt;
        }

        private static Statement ImportAction(ActionGroupActions_Extended actionConfig)
        {
            // The root element's local name identifies the action type, and its Assembly attribute
            // names the assembly. Malformed configuration makes Parse throw.
            var xml = XElement.Parse(actionConfig.Action_Configuration);
            string actionTypeName = xml.Name.LocalName;
            string assemblyName = (string)xml.Attribute("Assembly");

            // Only this exact type and assembly pair becomes a native assignment. Its name and
            // value are read through dynamic property access on the deserialized configuration.
            if (actionTypeName == "Privobex.BuildMaster.Extensibility.Actions.Variables.SetVariableAction" && assemblyName == "BuildMasterExtensions")
            {
                dynamic config = Util.Persistence.CreateDynamicInstanceFromXml(actionConfig.Action_Configuration);
                var varName = (string)config.VariableName;
                var varValue = (string)config.VariableValue;

                return Statement.AssignVariable(varName, varValue);
            }

            // The XML is reserialized without formatting. A target server id takes precedence over
            // a target variable name, and if neither is set no target argument is passed.
            var args = new Dictionary<string, string>
                    {
                        { "config", xml.ToString(SaveOptions.DisableFormatting) }
                    };

            if (actionConfig.Target_Server_Id != null)
                args.Add("target_server_id", actionConfig.Target_Server_Id.ToString());
            else if (!string.IsNullOrWhiteSpace(actionConfig.Target_Server_Variable_Name))
                args.Add("target_server", actionConfig.Target_Server_Variable_Name);
            
            return Statement.Action("legacy_action", args);
        }
    }
}
