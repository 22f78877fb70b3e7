/*
 * Shows whether a build is ready for its pipeline's next stage. Initialize hides the control when
 * the build has no pipeline, the pipeline row is missing, or no next stage is found. Otherwise it
 * adds a Knockout container whose entry point receives the build id, the next stage name and a
 * data URL for GetUpdateData. GetUpdateData merges deployment window status and approval status
 * into an UpdateData object, whose lowercase properties are what the client reads.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.DeploymentWindows
{
    internal sealed class DeploymentWindowStatus : SimpleVirtualCompositeControl
    {
        private Builds_Extended build;

        public DeploymentWindowStatus(Builds_Extended b)
        {
            this.build = b;
        }

        [AjaxMethod]
        private static object GetUpdateData(int buildId, string targetStage)
        {
            var info = BuildMaster.API.Builds.GetDeploymentWindowStatus(buildId, targetStage);
            var agls = BuildMaster.API.Approvals.GetStatus(buildId, targetStage);

            return new UpdateData(info, agls);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The null-conditional covers both a missing build and a build without a pipeline.
            if (this.build?.Pipeline_Id == null)
            {
                this.Visible = false;
                return;
            }

            var pipeTable = DB.Pipelines_GetPipeline(this.build.Pipeline_Id);
            if (pipeTable == null)
            {
                this.Visible = false;
                return;
            }

            var pipeline = Pipeline.CreateFromTable(pipeTable);
            // A null next stage means there is no target stage to report, so the control is
            // hidden.
            var nextStage = pipeline.TryGetNextStage(this.build.Latest_PipelineStage_Name);
            if (nextStage == null)
            {
                this.Visible = false;
                return;
            }


            // The container's ID is passed as containerId so the script can bind to this
            // instance's markup.
            Controls.Add(
                new KnockoutContainer(this.GetType())
                {
                    EntryPoint = "DeploymentWindowStatus.Init",
                    AdditionalDependencies = { new StylesheetResource("/controls/deploymentwindows/deploymentwindowstatus.cs.css") },
                    GetInputArguments = c => new
                    {
                        containerId = c.ID,
                        buildId = this.build.Build_Id,
                        stageName = nextStage.Name,
                        jsonUrl = DynamicHttpHandling.GetJavascriptDataUrl((Func<int, string, object>)GetUpdateData)
                    }
                }
            );
        }

        private sealed class UpdateData
        {
            private DeploymentWindowInfo d;
            private ApprovalStatus a;

            public UpdateData(DeploymentWindowInfo d, ApprovalStatus a)
            {
                this.d = d;
                this.a = a;
            }

            /// <summary>
            /// Server local time at the moment the object is read, in short time format.
            /// </summary>
            public string currentTime => DateTime.Now.ToShortTimeString();

            public bool isEligible => this.d.IsEligible;

            /// <summary>
            /// Null when no promotion is scheduled; otherwise converted to server local time.
            /// </summary>
            public string scheduledDate => this.d.ScheduledPromotion?.ToLocalTime().DateTime.ToString();

            /// <summary>
            /// A null ScheduledPromotionInWindow counts as false.
            /// </summary>
            public bool scheduledDateInWindow => this.d.ScheduledPromotionInWindow == true;

            public bool scheduledInPast
            {
                get
                {
                    var date = this.d.ScheduledPromotion;
                    var now = DateTimeOffset.Now;

                    // With no scheduled promotion this returns false rather than treating the date
                    // as past.
                    return date != null && date < now;
                }
            }

            /// <summary>
            /// Comma-joined window descriptions; no windows gives an empty string.
            /// </summary>
            public string windowDescription => string.Join(", ", d.Windows.Select(w => w.GetDescription().ToString()));

            /// <summary>
            /// Each user approval and each group approval counts once, so a group needing three
            /// approvers adds one to the total.
            /// </summary>
            public int approvalsRequired => a.UserApprovals.Count + a.GroupApprovals.Count;

            public int approvalsReceived
            {
                get
                {
                    int uappr = this.a.UserApprovals.Count(a => a.Received != null);
                    // A group counts only when its received approvals reach its required count; a
                    // group needing 2 with 1 received adds nothing.
                    int gappr = this.a.GroupApprovals.Count(a => a.Received.Count >= a.Approval.Count);

                    return uappr + gappr;
                }
            }

            public int windowCount => d.Windows.Count;
        }
    }
}
