/*
 * Serves AJAX calls that read and edit deployment plans. GetPlan loads one plan's action groups
 * and actions and shapes them into an anonymous result object. Each editing method first checks
 * permissions through ValidateTask, then changes the stored data, then returns GetPlan for the
 * affected plan so the caller receives a fresh view. ActionGroupData and ActionData turn database
 * rows into display records, and ServerImage builds the HTML fragment naming the server a group or
 * action runs on. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using System.Web;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentPlans
{
    internal static class AjaxMethods
    {
        /// <summary>
        /// Only lookup by deploymentPlanId is supported: with no id the method throws whatever else
        /// is passed, and workflowId is not read.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        public static object GetPlan(int? deploymentPlanId = null, int? workflowId = null, int? workflowStepSequence = null)
        {
            if (deploymentPlanId == null && workflowStepSequence == null)
                throw new NotImplementedException();

            if (deploymentPlanId == null)
                throw new NotImplementedException();

            var plan = Plans_GetDeploymentPlan(deploymentPlanId);
            // May be null when the plan query returns no plan row, so each flag below falls back
            // to false and each URL is built with an id of 0.
            var deploymentPlan = plan.DeploymentPlans.FirstOrDefault();

            // DeploymentPlanId turns a missing plan, whose id defaults to 0, into null.
            // ActionGroups are ordered by sequence, and GroupJoin attaches the actions sharing
            // each group's ActionGroup_Id, so a group with no actions gets an empty sequence, not
            // null. SharedActionGroups stops counting after two rows, because it only needs to
            // know whether more than one exists.
            return new
            {
                DeploymentPlanId = Util.NullIf(plan.DeploymentPlans.Select(p => p.DeploymentPlan_Id).FirstOrDefault(), 0),
                ActionGroups = plan.DeploymentPlanActionGroups_Extended.OrderBy(g => g.DeploymentPlanActionGroup_Sequence).GroupJoin(plan.ActionGroupActions_Extended, g => g.ActionGroup_Id, a => a.ActionGroup_Id, (g, a) => new { Group = g, Actions = a }).Select(g => new ActionGroupData(g.Group, g.Actions)),
                HasOldPlans = (deploymentPlan != null) ? (deploymentPlan.DeploymentPlan_Name != null) : false,
                SharedActionGroups = plan.ApplicationDeploymentPlans.Take(2).Count() > 1,
                HasOtterScript = (deploymentPlan != null) ? (deploymentPlan.OtterScript_Bytes != null): false,
                InterpretedPlansUrl = EditOtterScriptPage.BuildUrl((deploymentPlan?.DeploymentPlan_Id) ?? 0),
                HasUserInterfaceChanges = deploymentPlan != null ? deploymentPlan.AllowLocalChanges_Indicator : false,
                ReverseLinkUrl = ConvertPlanToOtterScriptPage.BuildUrl((deploymentPlan?.DeploymentPlan_Id) ?? 0)
            };
        }

        /// <summary>
        /// Moves a group to newSequence, or, when copy or link is set, creates a new group in the
        /// same plan and places that at newSequence instead; link wins when both flags are true.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        public static object ResequenceActionGroup(int groupId, int newSequence, bool copy, bool link)
        {
            var sourceGroup = Plans_GetDeploymentPlanActionGroup(groupId);

            var actionGroup = sourceGroup.DeploymentPlanActionGroups_Extended.First();

            // The check is not read-only, because every branch below writes to the plan.
            ValidateTask(null, null, sourceGroup.ApplicationDeploymentPlans, false);

            if (!copy && !link)
            {
                Plans_ResequenceActionGroup(groupId, newSequence);
            }
            else
            {
                int newGroupId;
                if (link)
                    newGroupId = Util.Plans.LinkActionGroup(groupId, actionGroup.DeploymentPlan_Id);
                else
                    newGroupId = Util.Plans.CopyActionGroup(groupId, actionGroup.DeploymentPlan_Id);
                // The new group is placed at newSequence after it is created, so the new group is
                // what is resequenced and the source keeps its position.
                Plans_ResequenceActionGroup(newGroupId, newSequence);
            }

            return GetPlan(actionGroup.DeploymentPlan_Id);
        }

        /// <summary>
        /// Moves an action within its group, moves it into another group, or, when copy is set,
        /// recreates it in the target group, and then returns the source plan.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        public static object ResequenceAction(int sourceGroupId, int sourceSequence, int targetGroupId, int targetSequence, bool copy)
        {
            var sourceGroup = Plans_GetDeploymentPlanActionGroup(sourceGroupId);
            var sourceActionGroup = sourceGroup.DeploymentPlanActionGroups_Extended.First();

            var targetGroup = Plans_GetDeploymentPlanActionGroup(targetGroupId);

            // A copy only reads the source, so the source check is read-only in that case, while
            // the target is always checked for writing.
            ValidateTask(null, null, sourceGroup.ApplicationDeploymentPlans, copy);
            ValidateTask(null, null, targetGroup.ApplicationDeploymentPlans, false);

            if (!copy)
            {
                // Within one group only the sequence changes; across groups the action is moved
                // into the target group at targetSequence.
                if (sourceGroupId == targetGroupId)
                {
                    Plans_ResequenceAction(sourceGroupId, sourceSequence, targetSequence);
                }
                else
                {
                    Plans_ChangeActionGroup(sourceGroupId, sourceSequence, targetGroupId, targetSequence);
                }
            }
            else
            {
                var actionGroup = targetGroup.DeploymentPlanActionGroups_Extended.First();
                // First throws if no action in the source group has sourceSequence.
                var action = sourceGroup.ActionGroupActions_Extended.First(p => p.Action_Sequence == sourceSequence);

                // Every stored setting of the source action is passed again, with a null id, so
                // the result is a separate action in the target group's ActionGroup_Id.
                var newActionId = Plans_CreateOrUpdateAction(actionGroup.ActionGroup_Id, null, action.Server_Id, action.Server_Variable_Name, action.Long_Description,
                    action.ResumeNextOnFailure_Indicator, action.Action_Configuration, action.Short_Description, action.Active_Indicator, action.Retry_Count, action.LogFailureAsWarning_Indicator,
                    action.Target_Server_Id, action.Target_Server_Variable_Name, action.ExtensionConfiguration_Id);

                // The value returned by Plans_CreateOrUpdateAction is passed as the current
                // position, and no resequence call is made when it already equals targetSequence.
                if (targetSequence != newActionId)
                {
                    Plans_ResequenceAction(targetGroupId, newActionId, targetSequence);
                }
            }

            return GetPlan(sourceActionGroup.DeploymentPlan_Id);
        }

        /// <summary>
        /// planId and stepSequence arrive as strings and are parsed here; stepSequence is parsed
        /// but not used afterwards.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        public static object ChangeActionGroupDeploymentPlan(int planActionGroupId, int workflowId, string planId, string stepSequence)
        {
            var newPlanId = AH.ParseInt(planId);
            var newStepId = AH.ParseInt(stepSequence);

            var plan = Plans_GetDeploymentPlanActionGroup(planActionGroupId);
            // Read before the move, so the plan returned at the end is the one the group leaves.
            var dpag = plan.DeploymentPlanActionGroups_Extended.First();

            ValidateTask(null, null, plan.ApplicationDeploymentPlans, false);

            // A planId that does not parse gives null and throws, after the source plan has
            // already been checked.
            if(newPlanId == null)
                throw new NotImplementedException();

            // The destination plan must also pass the write check, so a user needs rights on both
            // plans to move a group between them.
            ValidateTask(null, null, Plans_GetDeploymentPlan(newPlanId).ApplicationDeploymentPlans, false);

            Plans_ChangeActionGroupDeploymentPlan(
                planActionGroupId,
                newPlanId
            );
            return GetPlan(dpag.DeploymentPlan_Id);
        }

        /// <summary>
        /// Adds an action group to an existing plan; as in GetPlan, a missing deploymentPlanId
        /// throws.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        public static object CreateActionGroup(int? deploymentPlanId = null, int? workflowId = null, int? workflowStepSequence = null)
        {
            if (deploymentPlanId == null && workflowStepSequence == null)
                throw new NotImplementedException();
            
            if (deploymentPlanId == null)
                throw new NotImplementedException();

            // All optional settings are passed as null apart from one flag set to YN.Yes, and the
            // refreshed plan is returned.
            Plans_CreateDeploymentPlanActionGroup(deploymentPlanId,
                    null, null, null, null,
                    null, YN.Yes, null, null, null, null, null);

            return GetPlan(deploymentPlanId);
        }

        /// <summary>
        /// Resolves the application and environment to check from the plan's application links and
        /// throws SecuredTaskDeniedException when the current user lacks the rights. The values
        /// passed in for applicationId and environmentId are always replaced or kept as they are,
        /// depending on the branch taken below.
        /// </summary>
        private static void ValidateTask(int? applicationId, int? environmentId, IEnumerable<ApplicationDeploymentPlans> applicationPlans, bool readOnly)
        {
            if (!applicationPlans.Any())
            {
                applicationId = applicationId;
                environmentId = environmentId;
            }
            else if (applicationPlans.Distinct(p => p.Application_Id).Take(2).Count() == 1)
            {
                var plan = applicationPlans.First();

                applicationId = plan.Application_Id;
                environmentId = plan.Environment_Id;
            }
            else
            {
                // Links to two or more applications fall back to a check without any application
                // scope.
                applicationId = null;
                environmentId = null;
            }

            if (applicationId != null)
            {
                // ViewDeploymentPlans alone is enough. Without it, a read-only caller may still
                // pass with ViewPlansDeploy, while a writing caller is always refused.
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewDeploymentPlans, null, applicationId, environmentId))
                {
                    if (!readOnly || !WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewPlansDeploy, null, applicationId, environmentId))
                        throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ViewDeploymentPlans, WebUserContext.UserInfo.Name);
                }
            }
            else
            {
                if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewDeploymentPlans, null, null, null, null))
                {
                    if (!readOnly || !WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewPlansDeploy, null, null, null, null))
                        throw new SecuredTaskDeniedException(BuildMasterSecuredTask.ViewPlansDeploy, WebUserContext.UserInfo.Name);
                }
            }
        }

        /// <summary>
        /// Holds a server label, an icon file name and an optional CSS class. default(ServerImage)
        /// has a null name and renders as an empty string.
        /// </summary>
        private struct ServerImage
        {
            string serverName;
            string icon;
            string @class;

            public ServerImage(string serverName, string icon, string @class = null)
            {
                this.serverName = serverName;
                this.icon = icon;
                this.@class = @class;
            }
            public string ServerName => serverName;

            public string Icon => icon;

            public string Class => @class;

            /// <summary>
            /// Chooses the label and icon for an action. Example: a target with Server_Name null,
            /// Server_Variable_Name "src" and Target_Server_Name "B" that is not a group gives
            /// "$src → B" with servertoserver.svg and class "transfer".
            /// </summary>
            public static ServerImage GetServerImage(ActionGroupActions_Extended action)
            {
                // An action with no server of its own shows "(inherited)" only when its
                // configuration XML names a type deriving from AgentBasedActionBase. Unparsable
                // XML, or a type name that Type.GetType cannot resolve (null then makes
                // IsSubclassOf throw), ends in the catch and an empty image.
                if (action.Server_Id == null && action.Server_Variable_Name == null)
                {
                    try
                    {
                        var xml = XElement.Parse(action.Action_Configuration);
                        if (Type.GetType(xml.Name.LocalName + "," + (string)xml.Attribute("Assembly")).IsSubclassOf(typeof(AgentBasedActionBase)))
                            return new ServerImage("(inherited)", "inheritedserver.svg");
                    }
                    catch { return default(ServerImage); }
                }

                // A transfer to another server takes precedence over the variable, group and pool
                // cases below.
                if (action.Target_Server_Id != null || action.Target_Server_Variable_Name != null)
                {
                    if (action.Target_ServerType_Code == ServerTypeCodes.Group)
                        return new ServerImage(action.Server_Name + " → " + action.Target_Server_Name, "servertogroup.svg", "transfer");
                    else
                        return new ServerImage(Util.CoalesceStr(action.Server_Name, "$" + action.Server_Variable_Name) + " → " + Util.CoalesceStr(action.Target_Server_Name, "$" + action.Target_Server_Variable_Name), "servertoserver.svg", "transfer");
                }
                if (action.Server_Variable_Name != null)
                    return new ServerImage("$" + action.Server_Variable_Name, "variableserver.svg", "variable");

                if (action.ServerType_Code == ServerTypeCodes.Group)
                    return new ServerImage(action.Server_Name, "servergroupicon.svg");
                if (action.ServerType_Code == ServerTypeCodes.Pool)
                    return new ServerImage(action.Server_Name, "serverpoolicon.svg");

                // A Server_Id of exactly 1 gets its own icon file; any other id uses the generic
                // one.
                if (action.Server_Id == 1)
                    return new ServerImage(action.Server_Name, "primaryservericon.svg");
                else
                    return new ServerImage(action.Server_Name, "servericon.svg");
            }
            /// <summary>
            /// Same rules as the action overload but without the inherited and transfer cases; a
            /// group with no server yields an empty image.
            /// </summary>
            public static ServerImage GetServerImage(DeploymentPlanActionGroups_Extended group)
            {
                if (group.Server_Id == null && group.Server_Variable_Name == null)
                    return default(ServerImage);

                if (group.Server_Variable_Name != null)
                    return new ServerImage("$" + group.Server_Variable_Name, "variableserver.svg", "variable");

                if (group.ServerType_Code == ServerTypeCodes.Group)
                    return new ServerImage(group.Server_Name, "servergroupicon.svg");
                if (group.ServerType_Code == ServerTypeCodes.Pool)
                    return new ServerImage(group.Server_Name, "serverpoolicon.svg");

                if (group.Server_Id == 1)
                    return new ServerImage(group.Server_Name, "primaryservericon.svg");
                else
                    return new ServerImage(group.Server_Name, "servericon.svg");
            }

            /// <summary>
            /// Example: name "$web", class "variable" and icon "variableserver.svg" give a span
            /// with class variable wrapping $web, a space, then an img tag pointing at
            /// /Resources/Images/Icons/variableserver.svg. The name is appended without HTML
            /// encoding.
            /// </summary>
            public override string ToString()
            {
                if (string.IsNullOrEmpty(ServerName))
                    return string.Empty;

                var sb = new StringBuilder();

                if (!string.IsNullOrEmpty(Class))
                    sb.AppendFormat("<span class=\"{0}\">", Class);

                sb.Append(ServerName);

                if (!string.IsNullOrEmpty(Class))
                    sb.AppendFormat("</span>");

                sb.Append(' ');

                if (!string.IsNullOrEmpty(Icon))
                    sb.AppendFormat("<img src=\"/Resources/Images/Icons/{0}\" alt=\"\"/>", Icon);

                return sb.ToString();
            }
        }
        private sealed class ActionData
        {
            /// <summary>
            /// Descriptions come from the deserialized action when possible; if deserializing or
            /// describing throws, the stored short and long descriptions are HTML-encoded instead.
            /// variableSupportCode is not read.
            /// </summary>
            public ActionData(ActionGroupActions_Extended action, string variableSupportCode)
            {
                var serverImage = ServerImage.GetServerImage(action);

                try
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    var desc = ((ActionBase)Persistence.DeserializeFromPersistedObjectXml(action.Action_Configuration)).GetActionDescription();
                    // A missing ShortDescription falls back to the stored text, HTML-encoded,
                    // while a missing LongDescription becomes an empty string.
                    this.name = desc.ShortDescription != null ? desc.ShortDescription.ToHtml() : HttpUtility.HtmlEncode(action.Short_Description);
                    this.desc = desc.LongDescription != null ? desc.LongDescription.ToHtml() : string.Empty;
#pragma warning restore CS0618 // Type or member is obsolete
                }
                catch
                {
                    this.name = HttpUtility.HtmlEncode(action.Short_Description);
                    this.desc = HttpUtility.HtmlEncode(action.Long_Description);
                }

                this.seq = action.Action_Sequence;
                this.active = action.Active_Indicator;
                // Empty when GetServerImage returned a default image, for example after a
                // configuration that would not parse.
                this.serverHtml = serverImage.ToString();
            }

            public int seq { get; set; }
            public string name { get; set; }
            public string desc { get; set; }
            public bool active { get; set; }
            public string serverHtml { get; set; }
        }
        private sealed class ActionGroupData
        {
            /// <summary>
            /// Copies display fields from the group row and renders its predicate tree and its
            /// success and failure jumps as text.
            /// </summary>
            public ActionGroupData(DeploymentPlanActionGroups_Extended actionGroup, IEnumerable<ActionGroupActions_Extended> actions)
            {
                var serverImage = ServerImage.GetServerImage(actionGroup);

                this.id = actionGroup.DeploymentPlanActionGroup_Id;
                this.seq = actionGroup.DeploymentPlanActionGroup_Sequence;
                this.name = actionGroup.ActionGroup_Name;
                this.desc = actionGroup.ActionGroup_Description;
                this.dep = actionGroup.Deployable_Name;
                if (!string.IsNullOrEmpty(actionGroup.Referenced_Application_Name))
                    this.dep += " (from " + actionGroup.Referenced_Application_Name + ")";
                this.active = actionGroup.Active_Indicator;
                // A group counts as shared when more than one plan-group row refers to it.
                this.shared = actionGroup.DeploymentPlanActionGroup_Count > 1;
                this.parallel = actionGroup.Parallel_Indicator;
                this.iterateServers = actionGroup.Iterate_Servers_Indicator;
                this.iterateDeployables = actionGroup.Iterate_Deployables_Indicator;
                this.serverHtml = serverImage.ToString();
                this.planId = actionGroup.ActionGroup_Id;
                if (actions != null)
                    this.actions = actions.Select(a => new ActionData(a, VariableSupportCodes.All)).OrderBy(a => a.seq);

                if (!string.IsNullOrEmpty(actionGroup.Predicate_Configuration))
                {
                    var html = new StringBuilder();
                    // Unlike the action descriptions, a predicate that fails to deserialize is not
                    // caught here and throws out of the constructor.
                    RenderPredicate((PredicateBase)Persistence.DeserializeFromPersistedObjectXml(actionGroup.Predicate_Configuration), html);
                    this.predicateHtml = html.ToString();
                }

                if (actionGroup.OnSuccess_DeploymentPlanActionGroup_Id != null)
                {
                    // Example: a success target with sequence 3 and name "Deploy" shows "#3:
                    // Deploy"; without a name, just "#3".
                    this.onSuccess = "#" + actionGroup.OnSuccess_DeploymentPlanActionGroup_Sequence;
                    if (!string.IsNullOrEmpty(actionGroup.OnSuccess_DeploymentPlanActionGroup_Name))
                        this.onSuccess += ": " + actionGroup.OnSuccess_DeploymentPlanActionGroup_Name;
                }

                if (actionGroup.OnFailure_DeploymentPlanActionGroup_Id != null)
                {
                    this.onFailure = "#" + actionGroup.OnFailure_DeploymentPlanActionGroup_Sequence;
                    if (!string.IsNullOrEmpty(actionGroup.OnFailure_DeploymentPlanActionGroup_Name))
                        this.onFailure += ": " + actionGroup.OnFailure_DeploymentPlanActionGroup_Name;
                }
                else if (actionGroup.OnFailure_Continue_Indicator.Value)
                {
                    this.onFailure = "next action group";
                }
            }

            /// <summary>
            /// Writes one list item per predicate and recurses into group predicates. Example: a
            /// group G holding A and B gives an li for G containing a ul with an li for A and an li
            /// for B. The caller supplies no outer ul.
            /// </summary>
            private static void RenderPredicate(PredicateBase predicate, StringBuilder buffer)
            {
                buffer.Append("<li>");
                // Predicate text is encoded so that it cannot add markup to the rendered list.
                buffer.Append(HttpUtility.HtmlEncode(predicate.ToString()));

                var group = predicate as GroupPredicateBase;
                if (group != null)
                {
                    buffer.Append("<ul>");
                    foreach (var p in group.Predicates)
                        RenderPredicate(p, buffer);
                    buffer.Append("</ul>");
                }

                buffer.Append("</li>");
            }

            public int id { get; private set; }
            public int seq { get; private set; }
            public string name { get; private set; }
            public string desc { get; private set; }
            public string dep { get; private set; }
            public int envId { get; private set; }
            public bool active { get; private set; }
            public bool shared { get; private set; }
            public bool overridden { get; private set; }
            public bool parallel { get; private set; }
            public bool iterateServers { get; private set; }
            public bool iterateDeployables { get; private set; }
            public string serverHtml { get; set; }
            public string predicateHtml { get; private set; }
            public int planId { get; private set; }
            public string onSuccess { get; private set; }
            public string onFailure { get; private set; }
            public IEnumerable<ActionData> actions { get; private set; }
        }
    }
}
