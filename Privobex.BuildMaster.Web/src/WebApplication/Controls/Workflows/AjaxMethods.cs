/*
 * Serves workflow-configuration AJAX calls. Each endpoint loads a workflow or workflow step
 * through stored procedures and checks WorkflowConfiguration privileges against the application
 * found in that data. Some endpoints then run a change. Every endpoint returns freshly rebuilt
 * Json* objects, which the page uses to redraw the workflow, its build step, its environment
 * steps, their approvals and their post-deployment steps. Deployment-plan labels come from
 * FormatDeploymentPlanName. It looks names up in a map that CreateStepToWorkflowNamesMap builds
 * per application, keyed by EnvPlanPair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Workflows;
using Privobex.BuildMaster.Web.WebApplication.Pages.EventListeners;
using Privobex.BuildMaster.Web.WebApplication.Pages.Workflows;
using Privobex.Data;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.Extensions;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Reflection;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Workflows
{
    internal static class AjaxMethods
    {
        /// <summary>
        /// Dictionary key that pairs an optional environment with a deployment plan. A null
        /// EnvironmentId stands for the build step, which has no environment. Two pairs are equal
        /// only when both fields match.
        /// </summary>
        private struct EnvPlanPair : IEquatable<EnvPlanPair>
        {
            public int? EnvironmentId;
            public int DeploymentPlanId;
            public EnvPlanPair(Data.Tables.ApplicationDeploymentPlans plan)
            {
                EnvironmentId = plan.Environment_Id;
                DeploymentPlanId = plan.DeploymentPlan_Id;
            }
            public EnvPlanPair(Data.Tables.WorkflowSteps_Extended step)
            {
                EnvironmentId = step.Environment_Id;
                // Reads DeploymentPlan_Id.Value, so the step must have a plan assigned;
                // Nullable.Value throws InvalidOperationException when it has none.
                DeploymentPlanId = step.DeploymentPlan_Id.Value;
            }
            public EnvPlanPair(int? environmentId, int deploymentPlanId)
            {
                this.EnvironmentId = environmentId;
                this.DeploymentPlanId = deploymentPlanId;
            }
            public bool Equals(EnvPlanPair other) => EnvironmentId == other.EnvironmentId && DeploymentPlanId == other.DeploymentPlanId;
            public override bool Equals(object obj)
            {
                if (!(obj is EnvPlanPair))
                    return false;
                return Equals((EnvPlanPair)obj);
            }
            /// <summary>
            /// A null environment hashes as 0. For example, (3, 5) gives (3*17)^5 = 51^5 = 54, and
            /// (null, 5) gives 0^5 = 5.
            /// </summary>
            public override int GetHashCode() => (EnvironmentId.GetHashCode() * 17) ^ (DeploymentPlanId);
        }

        [AjaxMethod]
        public static object GetWorkflow(int workflowId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            // First() throws if the workflow ID matches no row. Privileges can only be checked
            // after this fetch, because the application ID comes from the workflow row.
            var workflow = results.Workflows_Extended.First();
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);
            return new JsonWorkflow(workflow, results.WorkflowSteps_Extended, results.BuildPromotionRequirements_Extended, results.EventListeners_Extended);
        }

        [AjaxMethod]
        public static IEnumerable<object> GetWorkflows(int applicationId)
        {
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: applicationId);

            // Privileges are checked once for the application here. Each workflow is then checked
            // again inside GetWorkflow.
            var results = Data.StoredProcs.Workflows_GetWorkflows(applicationId, YNIndicator.Yes, (string)null)
                .Execute();

            // Select is deferred, so each workflow is fetched again through GetWorkflow, one
            // stored-procedure call per workflow, only when the result is enumerated (for example,
            // during serialization).
            return  results.Select(w => (object)GetWorkflow(w.Workflow_Id));
        }

        [AjaxMethod]
        public static object GetBuildStep(int workflowId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            // Unlike GetWorkflow, this endpoint reports a missing workflow with a message that
            // names the ID.
            var workflow = results.Workflows_Extended.FirstOrDefault();
            if (workflow == null)
                throw new InvalidOperationException(string.Format("Workflow (ID={0}) does not exist.", workflowId));

            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);

            // Keeps only listeners attached to the build step, so listeners on environment steps
            // are not shown under it.
            var listeners = results.EventListeners_Extended.Where(l => l.BuildStep_Workflow_Id.HasValue);
            var map = CreateStepToWorkflowNamesMap(workflow.Single_Application_Id);
            // May return null when the workflow has neither a build importer template nor a build
            // deployment plan.
            return JsonBuildStep.Create(workflow, listeners, map);
        }

        [AjaxMethod]
        public static object GetWorkflowStep(int workflowId, int environmentId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflowStep(workflowId, environmentId).Execute();

            var step = results.WorkflowSteps_Extended.First();
            // The check also passes the step's environment, so access can be limited per
            // environment as well as per application.
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: step.Single_Application_Id, environmentId: step.Environment_Id);

            var map = CreateStepToWorkflowNamesMap(step.Single_Application_Id);
            return new JsonWorkflowStep(step, results.BuildPromotionRequirements_Extended, results.EventListeners_Extended, map);
        }

        [AjaxMethod]
        public static object DeleteRequirement(int workflowId, int environmentId, int requirementId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            var workflow = results.Workflows_Extended.First();
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);

            // Membership is checked against the requirements loaded for this workflow before
            // anything is deleted. An ID from another workflow is rejected.
            if (!results.BuildPromotionRequirements_Extended.Any(r => r.Requirement_Id == requirementId))
                throw new InvalidOperationException(string.Format("Requirement (ID={0}) does not exist in workflow (ID={1}).", requirementId, workflowId));

            Data.StoredProcs.Promotions_DeleteRequirement(requirementId).Execute();

            // Re-reads the step after the delete, so the client gets the approvals list without
            // the removed requirement.
            return GetWorkflowStep(workflowId, environmentId);
        }

        [AjaxMethod]
        private static object DeleteBuildStepEventListener(int eventListenerId, int workflowId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            var workflow = results.Workflows_Extended.First();
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);

            if (!results.EventListeners_Extended.Any(l => l.EventListener_Id == eventListenerId))
                throw new InvalidOperationException(string.Format("Event listener (ID={0}) does not exist in workflow (ID={1}).", eventListenerId, workflowId));

            Data.StoredProcs.EventListeners_DeleteEventListener(eventListenerId).Execute();

            // Builds the whole workflow again but returns only its build-step part, which is the
            // only section this listener belonged to.
            return ((JsonWorkflow)GetWorkflow(workflowId)).buildStep;
        }

        [AjaxMethod]
        private static object DeleteEventListener(int eventListenerId, int workflowId, int environmentId)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            var workflow = results.Workflows_Extended.First();
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);

            if (!results.EventListeners_Extended.Any(l => l.EventListener_Id == eventListenerId))
                throw new InvalidOperationException(string.Format("Event listener (ID={0}) does not exist in workflow (ID={1}).", eventListenerId, workflowId));

            Data.StoredProcs.EventListeners_DeleteEventListener(eventListenerId).Execute();

            // Returns the refreshed environment step rather than the whole workflow, since the
            // listener lived on that step.
            return GetWorkflowStep(workflowId, environmentId);
        }

        [AjaxMethod]
        public static object ResequenceWorkflowStep(int workflowId, int sourceSequence, int targetSequence)
        {
            var results = Data.StoredProcs.Workflows_GetWorkflow(workflowId).Execute();

            var workflow = results.Workflows_Extended.First();
            WebUserContext.ValidatePrivileges(SecuredTask.WorkflowConfiguration, applicationId: workflow.Single_Application_Id);

            // The stored procedure moves the step from sourceSequence to targetSequence. The full
            // workflow is returned because other steps' sequence numbers may have changed too.
            Data.StoredProcs.Workflows_MoveWorkflowStep(workflowId, sourceSequence, targetSequence).Execute();

            return GetWorkflow(workflowId);
        }

        /// <summary>
        /// JSON shape sent to the client. The lower-case property names are the field names the
        /// script reads.
        /// </summary>
        private sealed class JsonWorkflow
        {
            public JsonWorkflow(Data.Tables.Workflows_Extended workflow, IEnumerable<Data.Tables.WorkflowSteps_Extended> steps, IEnumerable<Data.Tables.BuildPromotionRequirements_Extended> requirements, IEnumerable<Data.Tables.EventListeners_Extended> listeners)
            {
                this.id = workflow.Workflow_Id;
                this.name = workflow.Workflow_Name;
                // Turns a stored code such as "FF0000" into "#FF0000". A null or empty code leaves
                // color null.
                this.color = string.IsNullOrEmpty(workflow.Color_Code) ? null : ("#" + workflow.Color_Code);
                // URL the client calls to reload this workflow through GetWorkflow.
                this.updateUrl = DynamicHttpHandling.GetJavascriptDataUrl<int, object>(GetWorkflow);
                this.global = workflow.Global_Indicator == "Y";
                this.allowLocalChanges = (bool)(YNIndicator)workflow.AllowLocalChanges_Indicator;
                this.properties = new JsonWorkflowProperties(workflow);

                // Lookups return an empty sequence for missing keys, so a step with no
                // requirements or listeners gets empty lists instead of an error.
                var joinedRequirements = requirements.ToLookup(r => r.Environment_Id);
                var joinedListeners = listeners.ToLookup(r => r.WorkflowStep_Environment_Id);

                // Built once and shared by the build step and every environment step, so the plan
                // query runs once per workflow here instead of once per step.
                IDictionary<EnvPlanPair, string> map = CreateStepToWorkflowNamesMap(workflow.Single_Application_Id);

                // Listeners whose WorkflowStep_Environment_Id is null belong to the build step, so
                // they are taken from the null key.
                this.buildStep = JsonBuildStep.Create(workflow, joinedListeners[null], map);

                // Steps are ordered by Step_Sequence, so the list follows the order set by
                // ResequenceWorkflowStep.
                this.steps = steps.OrderBy(s => s.Step_Sequence).Select(s => new JsonWorkflowStep(s, joinedRequirements[s.Environment_Id], joinedListeners[s.Environment_Id], map)).ToList();
            }

            public int id { get; private set; }
            public string name { get; private set; }
            public string color { get; private set; }
            public string updateUrl { get; private set; }

            public bool global { get; private set; }
            public bool allowLocalChanges { get; private set; }
            public JsonWorkflowProperties properties { get; private set; }
            public JsonBuildStep buildStep { get; private set; }
            public List<JsonWorkflowStep> steps { get; private set; }

            /// <summary>
            /// Worked out from id on every read, not stored.
            /// </summary>
            public string globalEditUrl { get { return EditWorkflowPage.BuildUrl(this.id); } }
        }

        private sealed class JsonWorkflowProperties
        {
            public JsonWorkflowProperties(Data.Tables.Workflows_Extended workflow)
            {
                // Only the exact string "Y" counts as true. Any other value, including null, maps
                // to false.
                this.active = workflow.Active_Indicator == "Y";
                this.autoDeployRelease = workflow.AutoDeployRelease_Indicator == "Y";
                this.allowOutOfSequencePromotions = workflow.AllowOutOfSequencePromotions_Indicator == "Y";
                this.autoCancelReleases = workflow.AutoCancelReleases_Indicator == "Y";
                this.autoIncrementReleases = workflow.AutoIncrementRelease_Indicator == "Y";
            }

            public bool active { get; private set; }
            public bool autoDeployRelease { get; private set; }
            public bool allowOutOfSequencePromotions { get; private set; }
            public bool autoCancelReleases { get; private set; }
            public bool autoIncrementReleases { get; private set; }
        }

        private sealed class JsonWorkflowStep
        {
            public JsonWorkflowStep(Data.Tables.WorkflowSteps_Extended step, IEnumerable<Data.Tables.BuildPromotionRequirements_Extended> requirements, IEnumerable<Data.Tables.EventListeners_Extended> listeners, IDictionary<EnvPlanPair, string> nameMap)
            {
                this.environmentId = step.Environment_Id;
                this.environmentName = step.Environment_Name;
                this.sequence = step.Step_Sequence;
                this.addApprovalUrl = SelectRequirementTypePage.BuildUrl(step.Environment_Id, step.Workflow_Id);
                this.approvals = requirements.Select(r => new JsonApproval(r)).ToList();
                this.postDeploymentSteps = listeners.Select(l => new JsonPostDeploymentStep(l)).ToList();
                // The automatic-promotion entry is not a stored listener. It is added last, after
                // every real listener.
                if (step.AutoPromote_Indicator == YN.Yes)
                    this.postDeploymentSteps.Add(new JsonPostDeploymentStep(step));
                this.deploymentPlanId = step.DeploymentPlan_Id;
                // Passes the step's own environment, so the label starts with the environment
                // name.
                this.deploymentPlanName = FormatDeploymentPlanName(step.DeploymentPlan_Id, step.DeploymentPlan_Name, step.Environment_Id, step.Environment_Name, nameMap);
            }

            public int environmentId { get; private set; }
            public string environmentName { get; private set; }
            public int sequence { get; private set; }
            public string addApprovalUrl { get; private set; }
            public List<JsonApproval> approvals { get; private set; }
            public List<JsonPostDeploymentStep> postDeploymentSteps { get; private set; }
            public int? deploymentPlanId { get; private set; }
            public string deploymentPlanName { get; private set; }
        }

        private sealed class JsonApproval
        {
            public JsonApproval(Data.Tables.BuildPromotionRequirements_Extended requirement)
            {
                this.description = requirement.Requirement_Description;
                this.type = requirement.RequirementType_Code;
                this.id = requirement.Requirement_Id;
                // A requirement with no Workflow_Id is shown as global rather than belonging to
                // this workflow.
                this.global = requirement.Workflow_Id == null;
            }

            public string description { get; private set; }
            public string type { get; private set; }
            public int id { get; private set; }
            public bool global { get; private set; }
        }

        private sealed class JsonPostDeploymentStep
        {
            /// <summary>
            /// Synthetic entry for a step's auto-promote flag. id and editUrl stay unset, and the
            /// delete link turns auto-promote off for this workflow and environment.
            /// </summary>
            public JsonPostDeploymentStep(Data.Tables.WorkflowSteps_Extended step)
            {
                this.description = "Automatically promote build to next environment once all approvals are met";
                this.deleteUrl = SetAutoPromotePage.BuildUrl(step.Workflow_Id, step.Environment_Id, false);
                this.active = true;
            }

            public JsonPostDeploymentStep(Data.Tables.Workflows_Extended workflow)
            {
                this.description = "Automatically promote build to first environment once all approvals are met";
                // A null environment targets the flag on the workflow's build step, not on an
                // environment step.
                this.deleteUrl = SetAutoPromotePage.BuildUrl(workflow.Workflow_Id, null, false);
                this.active = true;
            }

            public JsonPostDeploymentStep(Data.Tables.EventListeners_Extended listener)
            {
                // If the stored configuration cannot be deserialized or described, the catch falls
                // back to the stored description, HTML-encoded so it is safe to insert as markup.
                try
                {
                    var el = (EventListenerBase)Util.Persistence.DeserializeFromPersistedObjectXml(listener.EventListener_Configuration);
                    el.OwnerUsername = listener.Owner_User_Name;
                    this.description = el.GetCustomDescription().ToHtml(VariableSupportCodes.All);
                }
                catch
                {
                    description = System.Web.HttpUtility.HtmlEncode(listener.EventListener_Description);
                }
                this.id = listener.EventListener_Id;
                this.editUrl = CreateOrEditEventListenerPage.BuildUrl(listener.EventListener_Id);
                // Build-step listeners delete through DeleteBuildStepEventListener (listener,
                // workflow). All other listeners use DeleteEventListener, which also needs the
                // environment ID.
                this.deleteUrl = listener.BuildStep_Workflow_Id.HasValue ? DynamicHttpHandling.GetJavascriptDataUrl<int, int, object>(DeleteBuildStepEventListener) : DynamicHttpHandling.GetJavascriptDataUrl<int, int, int, object>(DeleteEventListener);
                this.active = (bool)(YNIndicator)listener.Active_Indicator;
            }

            public string description { get; private set; }
            public int id { get; private set; }
            public string editUrl { get; private set; }
            public string deleteUrl { get; private set; }
            public bool active { get; private set; }
        }

        private sealed class JsonBuildStep
        {
            private JsonBuildStep()
            {
            }

            public string title { get; private set; }
            public string description { get; private set; }
            public string editUrl { get; private set; }
            public string editButtonText { get; private set; }
            public string deleteUrl { get; private set; }
            public List<JsonPostDeploymentStep> postDeploymentSteps { get; private set; }
            public int? deploymentPlanId { get; private set; }
            public string deploymentPlanName { get; private set; }

            /// <summary>
            /// Picks the build-step kind from the workflow. An importer template wins if present,
            /// then a build deployment plan. With neither, it returns null. Both built kinds add
            /// the workflow-level auto-promote entry when Build_AutoPromote_Indicator is "Y".
            /// </summary>
            public static JsonBuildStep Create(Data.Tables.Workflows_Extended workflow, IEnumerable<Data.Tables.EventListeners_Extended> listeners, IDictionary<EnvPlanPair, string> nameMap)
            {
                if (workflow.BuildImporterTemplate_Configuration != null)
                {
                    // Deserializes the stored template to get the importer type. That type's
                    // BuildImporterPropertiesAttribute supplies the display name used in the
                    // title.
                    var template = (BuildImporterTemplateBase)Util.Persistence.DeserializeFromPersistedObjectXml(workflow.BuildImporterTemplate_Configuration);
                    var properties = template.BuildImporterType.GetCustomAttribute<BuildImporterPropertiesAttribute>();
                    var postSteps = listeners.Select(l => new JsonPostDeploymentStep(l)).ToList();
                    if (workflow.Build_AutoPromote_Indicator == "Y")
                        postSteps.Add(new JsonPostDeploymentStep(workflow));
                    // deploymentPlanId and deploymentPlanName are not set in this branch, so they
                    // stay null for importer build steps.
                    return new JsonBuildStep
                    {
                        title = "Build Importer: " + properties.Name,
                        description = template.GetDescription().ToHtml(VariableSupportCodes.New),
                        editUrl = typeof(CreateOrEditBuildImporterTemplatePage).GetCustomAttribute<CanonicalUrlAttribute>().CanonicalUrl,
                        editButtonText = "Edit Build Import Template",
                        deleteUrl = typeof(DeleteBuildStepPage).GetCustomAttribute<CanonicalUrlAttribute>().CanonicalUrl,
                        postDeploymentSteps = postSteps
                    };
                }
                else if (workflow.Build_DeploymentPlan_Id != null)
                {
                    // Extra query that gets the plan's own name. First() throws if the plan ID no
                    // longer matches a row.
                    var deploymentPlan = Data.StoredProcs.Plans_GetDeploymentPlan(workflow.Build_DeploymentPlan_Id, null)
                        .Execute()
                        .DeploymentPlans
                        .First();
                    var postSteps = listeners.Select(l => new JsonPostDeploymentStep(l)).ToList();
                    if (workflow.Build_AutoPromote_Indicator == "Y")
                        postSteps.Add(new JsonPostDeploymentStep(workflow));
                    // The description names the plan when it has a name. Otherwise it uses generic
                    // build-plan wording.
                    return new JsonBuildStep
                    {
                        title = "Create New Build",
                        description = deploymentPlan.DeploymentPlan_Name != null ? string.Format("Create a new build in BuildMaster using the \"{0}\" deployment plan.", deploymentPlan.DeploymentPlan_Name) : "Create a new build in BuildMaster using this application's build plan.",
                        editUrl = typeof(EditWorkflowBuildStepDeploymentPlanPage).GetCustomAttribute<CanonicalUrlAttribute>().CanonicalUrl,
                        editButtonText = "Change Build Plan",
                        deleteUrl = typeof(DeleteBuildStepPage).GetCustomAttribute<CanonicalUrlAttribute>().CanonicalUrl,
                        postDeploymentSteps = postSteps,
                        deploymentPlanId = workflow.Build_DeploymentPlan_Id,
                        deploymentPlanName = FormatDeploymentPlanName(workflow.Build_DeploymentPlan_Id, workflow.Build_DeploymentPlan_Name, null, null, nameMap)
                    };
                }

                return null;
            }
        }

        /// <summary>
        /// Labels a plan as "Environment: Name". For a local plan 7 in environment "Test" used by
        /// workflows Main and Hotfix, the map gives "(Hotfix, Main)", so the result is "Test:
        /// (Hotfix, Main)". A null plan gives "(unassigned)", and an unmatched plan gives "Test:
        /// (unnamed #7)".
        /// </summary>
        private static string FormatDeploymentPlanName(int? deploymentPlanId, string globalDeploymentPlanName, int? environmentId, string environmentName, IDictionary<EnvPlanPair, string> nameMap)
        {
            if (deploymentPlanId == null)
                return "(unassigned)";

            // The build step has no environment name, so its labels start with "Build".
            environmentName = environmentName ?? "Build";
            // A plan with a global name is labelled by that name and never looked up in the map.
            if (!string.IsNullOrEmpty(globalDeploymentPlanName))
                return string.Format("{0}: {1} (global)", environmentName, globalDeploymentPlanName);

            // The key uses the same environment ID as the map, null for the build step. A pair
            // with no entry, or an empty one, falls through to the "(unnamed #...)" label.
            var name = nameMap.GetValueOrDefault(new EnvPlanPair(environmentId, deploymentPlanId.Value));
            if (!string.IsNullOrEmpty(name))
                return string.Format("{0}: {1}", environmentName, name);

            return string.Format("{0}: (unnamed #{1})", environmentName, deploymentPlanId);
        }

        /// <summary>
        /// Maps each (environment, plan) pair used within the application to a parenthesized list
        /// of the workflows that use it. Each call runs a stored procedure.
        /// </summary>
        private static IDictionary<EnvPlanPair, string> CreateStepToWorkflowNamesMap(int? applicationId)
        {
            // Rows are filtered in memory to the application. GroupBy relies on EnvPlanPair
            // equality, so each key appears once and ToDictionary cannot hit a duplicate. Names
            // are made distinct and sorted. For example, rows (2,9,"Main"), (2,9,"Hotfix") and
            // (2,9,"Main") become "(Hotfix, Main)".
            return Data.StoredProcs.Plans_GetDeploymentPlans(YN.Yes)
                .Execute()
                .ApplicationDeploymentPlans
                .Where(a => a.Application_Id == applicationId)
                .GroupBy(a => new EnvPlanPair(a))
                .ToDictionary(
                    g => g.Key,
                    g => "(" + string.Join(", ", g.Select(a => a.Workflow_Name).Distinct().OrderBy(s => s)) + ")"
                );
        }
    }
}
