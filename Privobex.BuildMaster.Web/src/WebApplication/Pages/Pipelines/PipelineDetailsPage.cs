/*
 * Shows one pipeline, chosen by the PipelineId query-string value, or answers 404 with an error
 * box when no row matches. A found pipeline gets a banner, editor tabs and a Knockout container
 * whose input is a PipelineData snapshot. That snapshot is built from the database row and its
 * deserialized configuration by the nested data classes. Each Ajax delete method first checks the
 * manage privilege against the pipeline's application. It then removes one item, identified by
 * stage name and list index, and returns a fresh snapshot. The indexes the data classes emit are
 * the ones the client sends back to these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/details")]
    internal sealed class PipelineDetailsPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public int PipelineId { get; set; }

        public static string BuildUrl(int pipelineId) => HttpArgumentProvider.BuildUrl<PipelineDetailsPage>(Arg("PipelineId", pipelineId));

        protected override void CreateChildControls()
        {
            // A missing pipeline stops rendering here with status 404, so nothing below runs with
            // a null pipeline.
            var pipeline = DB.Pipelines_GetPipeline(this.PipelineId);
            if (pipeline == null)
            {
                this.Context.Response.StatusCode = 404;
                this.MainContent.Add(InfoBox.Error("No such pipeline with ID " + this.PipelineId));
                return;
            }

            // The title is set before the banners are built because both banner branches reuse it.
            this.Title = pipeline.Pipeline_Name + " Pipeline";

            var container = new KnockoutContainer(this)
            {
                EntryPoint = "PipelineDetailsPage.Init",
                InputArguments = PipelineData.Create(pipeline)
            };

            // A pipeline tied to an application gets that application's navigation banner, linking
            // to its pipelines list; a pipeline with no application gets a breadcrumb back to the
            // global pipelines list.
            this.MainContent.Add(
                new ISimpleControl[]
                {
                    pipeline.Application_Id == null
                    ? new BreadcrumbBanner().Action(b => { b.Add("Pipelines", PipelinesOverviewPage.BuildUrl()); b.Add(this.Title); })
                    : (ISimpleControl)new ApplicationNavigationBanner(pipeline.Application_Id.Value, this.Title).Action(b => { b.Add("Pipelines", ApplicationPipelinesOverviewPage.BuildUrl(pipeline.Application_Id.Value)); }),
                    new ContentContainer
                    (
                        new UnderlinedTabs
                        (
                            new Tab("Visual Editor", BuildUrl(PipelineId), true),
                            new Tab("JSON Editor", EditPipelineJsonPage.BuildUrl(PipelineId))
                        ),
                        container
                    )
                }
            );
        }

        /// <summary>
        /// The type code picks the approval list: "A" automatic, "G" group, "U" user, and any other
        /// value throws ArgumentException. The index counts only within that one list, matching how
        /// GateData numbers each kind.
        /// </summary>
        [AjaxMethod]
        private static object DeleteApproval(int pipelineId, string stageName, string type, int index)
        {
            EnsurePermissions(pipelineId);

            if (type == "A") API.Pipelines.DeleteAutomaticApproval(pipelineId, stageName, index);
            else if (type == "G") API.Pipelines.DeleteGroupApproval(pipelineId, stageName, index);
            else if (type == "U") API.Pipelines.DeleteUserApproval(pipelineId, stageName, index);
            else throw new ArgumentException(nameof(type));

            // The returned snapshot reflects the pipeline after the deletion.
            return PipelineData.Create(pipelineId);
        }
        /// <summary>
        /// The index is the window's position in the stage gate's DeploymentWindows, as numbered by
        /// GateData.
        /// </summary>
        [AjaxMethod]
        private static object DeleteDeploymentWindow(int pipelineId, string stageName, int index)
        {
            EnsurePermissions(pipelineId);

            API.Pipelines.DeleteDeploymentWindow(pipelineId, stageName, index);

            return PipelineData.Create(pipelineId);
        }
        /// <summary>
        /// The index is the target's position in the stage's Targets list, as carried in
        /// TargetData.stageIndex.
        /// </summary>
        [AjaxMethod]
        private static object DeleteTarget(int pipelineId, string stageName, int index)
        {
            EnsurePermissions(pipelineId);

            API.Pipelines.DeleteTarget(pipelineId, stageName, index);

            return PipelineData.Create(pipelineId);
        }
        /// <summary>
        /// The index is the listener's position in the stage's PostDeploymentEventListeners, as
        /// carried in EventListenerData.stageIndex.
        /// </summary>
        [AjaxMethod]
        private static object DeleteEvent(int pipelineId, string stageName, int index)
        {
            EnsurePermissions(pipelineId);

            API.Pipelines.DeletePostDeploymentEvent(pipelineId, stageName, index);

            return PipelineData.Create(pipelineId);
        }
        /// <summary>
        /// Unlike the other deletes, this one takes no stage or index, only the pipeline.
        /// </summary>
        [AjaxMethod]
        private static object DeleteImporter(int pipelineId)
        {
            EnsurePermissions(pipelineId);

            API.Pipelines.DeleteImporter(pipelineId);

            return PipelineData.Create(pipelineId);
        }
        [AjaxMethod]
        private static object DeleteVariable(int pipelineId, string variableName, string stageName)
        {
            EnsurePermissions(pipelineId);

            API.Pipelines.DeleteVariable(pipelineId, variableName, stageName);

            return PipelineData.Create(pipelineId);
        }

        /// <summary>
        /// The pipeline is loaded only to learn its application, so the privilege check is scoped
        /// to that application, and null means a global pipeline.
        /// </summary>
        private static void EnsurePermissions(int pipelineId)
        {
            var p = PipelineData.Create(pipelineId);

            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.PipelineDefinition_Manage, applicationId: p.applicationId);
        }

        /// <summary>
        /// Exposes a pipeline with lowercase property names for the client. Most properties are
        /// computed on each read, so every read of stages or variables builds new wrapper objects.
        /// </summary>
        private sealed class PipelineData
        {
            Pipeline p;
            Data.Tables.Pipelines data;

            public static PipelineData Create(Data.Tables.Pipelines d)
            {
                // Both privileges are checked against the pipeline's own application. A user who
                // has neither gets null instead of data.
                bool canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PipelineDefinition_Manage, applicationId: d.Application_Id);
                bool canView = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Pipelines_Operations_View, applicationId: d.Application_Id);

                if (!canManage && !canView)
                    return null;

                return new PipelineData(d, canManage);
            }
            /// <summary>
            /// This overload reloads the row on every call, which is how the Ajax methods pick up
            /// their own changes.
            /// </summary>
            public static PipelineData Create(int id) => Create(DB.Pipelines_GetPipeline(id));

            private PipelineData(Data.Tables.Pipelines pipelineData, bool canManage)
            {
                this.data = pipelineData ?? throw new ArgumentNullException(nameof(pipelineData));
                // The configuration is stored as persisted-object XML and cast to Pipeline, and
                // this is done once per snapshot.
                this.p = (Pipeline)Persistence.DeserializeFromPersistedObjectXml(pipelineData.Pipeline_Configuration);
                this.canManage = canManage;
            }

            public bool canManage { get; set; }
            public int id => this.data.Pipeline_Id;
            public int? applicationId => this.data.Application_Id;
            public string lastModified => WUtil.FormatFriendlyUserActionTime(data.ModifiedBy_User_Name, data.ModifiedOn_Date);
            public string name => p.Name;
            public string description => p.Description;
            public string color => p.Color;
            /// <summary>
            /// Each stage's index is its position in p.Stages.
            /// </summary>
            public IEnumerable<StageData> stages => p.Stages.Select((s, i) => new StageData(s, i, this.applicationId));
            public IEnumerable<VariableData> variables => p.Variables.Select(v => new VariableData(v));
            public bool enforceStageSequence => p.EnforceStageSequence;
            /// <summary>
            /// Only three post-deployment flags are copied into a plain object.
            /// </summary>
            public object postDeploymentOptions => new
            {
                createRelease = p.PostDeploymentOptions.CreateRelease,
                cancelReleases = p.PostDeploymentOptions.CancelReleases,
                deployRelease = p.PostDeploymentOptions.DeployRelease
            };
        }

        private sealed class StageData
        {
            PipelineStage s;
            int? applicationId;

            public StageData(PipelineStage s, int index, int? applicationId)
            {
                this.s = s;
                this.index = index;
                // The importer description comes from the first target that has a
                // BuildImporterTemplate. For targets [none, X, Y], X is used. With no such target
                // the value stays null, which makes usesImporter false.
                this.importerHtml = s.Targets.FirstOrDefault(t => t.BuildImporterTemplate != null)?.BuildImporterTemplate.GetDescription().ToHtml();
                this.applicationId = applicationId;
            }

            public bool usesImporter => this.importerHtml != null;
            public string importerHtml { get; }
            public int index { get; }
            public string name => s.Name;
            public string description => s.Description;
            public IEnumerable<VariableData> variables => s.Variables.Select(v => new VariableData(v));
            /// <summary>
            /// Each target receives its position within this stage together with the pipeline's
            /// application, which it needs for plan lookup.
            /// </summary>
            public object targets => s.Targets.Select((t, i) => new TargetData(t, i, applicationId));
            public object gate => new GateData(s.Gate, this.applicationId);
            public object postDeploymentEventListeners => s.PostDeploymentEventListeners.Select((e, i) => new EventListenerData(e, i));
            public bool autoPromote => s.AutoPromote;
            public string postDeploymentPlan => s.PostDeploymentPlan;
            /// <summary>
            /// True only for TargetExecutionMode.Sequential; every other mode reads as false.
            /// </summary>
            public bool sequential => s.TargetExecutionMode == TargetExecutionMode.Sequential;
        }

        private sealed class TargetData
        {
            public TargetData(PipelineStageTarget target, int index, int? applicationId)
            {
                this.plan = target.PlanName;
                this.environment = target.EnvironmentName;
                this.stageIndex = index;
                this.servers = target.ServerNames;
                this.serverRoles = target.ServerRoleNames;
                // The enum name is lowercased, so a value such as Sequential would become
                // "sequential".
                this.serverContext = target.DefaultServerContext.ToString().ToLower();
                // The status is sent as the PlanStatus member name, for example "GlobalNotFound".
                this.planStatus = GetPlanStatus(target.PlanName, applicationId).ToString();
            }

            public string plan { get; }
            public string planStatus { get; }
            public string environment { get; }
            public int stageIndex { get; }
            public IEnumerable<string> servers { get; }
            public IEnumerable<string> serverRoles { get; }
            public string serverContext { get; }

            /// <summary>
            /// Classifies a target's plan name. An empty or null name is NotFound. A name
            /// containing LEGACY::&lt;digits&gt; is resolved by numeric ID. Any other name is
            /// resolved by name lookup.
            /// </summary>
            static PlanStatus GetPlanStatus(string planName, int? applicationId)
            {
                if (string.IsNullOrEmpty(planName))
                {
                    return PlanStatus.NotFound;
                }

                // The match is case-insensitive and not anchored, so "legacy::42" or "x
                // LEGACY::42" both select ID 42.
                var match = System.Text.RegularExpressions.Regex.Match(planName, @"LEGACY::(?<1>\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // A digit run too large for int makes int.Parse throw OverflowException.
                    var data = DB.Plans_GetDeploymentPlan(int.Parse(match.Groups[1].Value), false);
                    var p = data.DeploymentPlans.FirstOrDefault();
                    // isGlobal is true when any of the plan's application associations has a
                    // different application. With application 5 and associations [5, 7] it is
                    // true. With no associations it is false, so an existing plan then counts as
                    // ApplicationLegacyPlan.
                    bool isGlobal = data.ApplicationDeploymentPlans.Any(a => a.Application_Id != applicationId);

                    if (p != null)
                    {
                        if (isGlobal)
                        {
                            return PlanStatus.GlobalLegacyPlan;
                        }
                        else
                        {
                            return PlanStatus.ApplicationLegacyPlan;
                        }
                    }
                    return PlanStatus.NotFound;
                }
                else
                {
                    // The lookup is scoped to the target's application. A found plan is
                    // ApplicationPlan only when the plan has its own application and the target's
                    // application is known; otherwise it counts as GlobalPlan.
                    var p = DB.Plans_GetPlanByName(applicationId, planName, PlanTypes.Deployment);
                    if(p != null && applicationId != null)
                    {
                        if(p.Application_Id != null)
                        {
                            return PlanStatus.ApplicationPlan;
                        }
                        else
                        {
                            return PlanStatus.GlobalPlan;
                        }
                    }
                    else if(p != null)
                    {
                        return PlanStatus.GlobalPlan;
                    }
                    else
                    {
                        // When the scoped lookup finds nothing, a separate name search is run. Any
                        // hit gives GlobalNotFound and no hit gives NotFound.
                        var matchingGlobalPlans = new DB.Context(false).Plans_GetPlansByName(planName, PlanTypes.Deployment);

                        if (matchingGlobalPlans.Any())
                        {
                            return PlanStatus.GlobalNotFound;
                        }
                        return PlanStatus.NotFound;
                    }
                }
            }

            /// <summary>
            /// Member names matter because they become the planStatus strings.
            /// </summary>
            private enum PlanStatus
            {
                ApplicationPlan,
                GlobalPlan,
                GlobalNotFound,
                ApplicationLegacyPlan,
                GlobalLegacyPlan,
                NotFound
            }
        }

        private sealed class EventListenerData
        {
            public EventListenerData(EventListenerBase e, int index)
            {
                // A listener without a custom description falls back to its ToString text.
                this.description = e.GetCustomDescription()?.ToString() ?? e.ToString();
                this.stageIndex = index;
            }

            public string description { get; }
            public int stageIndex { get; }
        }

        private sealed class GateData
        {
            public GateData(PipelineStageGate g, int? applicationId)
            {
                // The manage flag is worked out once per gate and copied into every approval
                // entry.
                this.canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PipelineDefinition_Manage, applicationId: applicationId);
                // Approvals are listed user first, then group, then automatic, and each kind
                // numbers from 0 on its own. For 2 user approvals and 1 group approval the entries
                // are U0, U1, G0. The type and index pair is what DeleteApproval expects.
                this.approvals = g.UserApprovals.Select((a, i) => new { canManage, description = a.Description, index = i, type = "U" })
                    .Concat(g.GroupApprovals.Select((a, i) => new { canManage, description = a.Description, index = i, type = "G" }))
                    .Concat(g.AutomaticApprovals.Select((a, i) => new { canManage, description = a.GetDescription().ToString(), index = i, type = "A" }));
                this.deploymentWindows = g.DeploymentWindows.Select((w, i) => new { index = i, description = w.GetDescription().ToString() });
            }

            public object approvals { get; }
            public object deploymentWindows { get; }
            public bool canManage { get; }
        }

        private sealed class VariableData
        {
            KeyValuePair<string, Privobex.BuildMaster.Infrastructure.VariableValueJsonModel> v;

            public VariableData(KeyValuePair<string, Privobex.BuildMaster.Infrastructure.VariableValueJsonModel> v)
            {
                this.v = v;
            }

            public string name => v.Key;
            public string value => v.Value.Value;
            public bool sensitive => v.Value.Sensitive;
            /// <summary>
            /// A Map gets "%", a Vector gets "@", and any other type gets "$".
            /// </summary>
            public string typePrefix => v.Value.TypeCode == VariableValueType.Map ? "%"
                : v.Value.TypeCode == VariableValueType.Vector ? "@"
                : "$";
        }
    }
}
