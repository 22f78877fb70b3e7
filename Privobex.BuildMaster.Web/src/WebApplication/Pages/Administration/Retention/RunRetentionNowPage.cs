/*
 * Lets a user run one retention policy immediately, optionally as a dry run. The button creates a
 * retention execution for the policy id, starts the execution dispatcher, then closes the modal
 * and navigates to the in-progress page for that execution.
 */
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Data;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Retention
{
    [ModalPage(Height = 300)]
    [CanonicalUrl("/administration/retention/run-now")]
    [PageTitle("Execute Retention Policy Now")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystem)]
    internal sealed class RunRetentionNowPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Unlike the create/edit page, this argument is required, since there is always an
        /// existing policy to run.
        /// </summary>
        [QueryStringArgument]
        public int RetentionPolicyId { get; set; }

        public static string BuildUrl(int retentionPolicyId)
        {
            return HttpArgumentProvider.BuildUrl<RunRetentionNowPage>(Arg(nameof(RetentionPolicyId), retentionPolicyId));
        }

        protected override void CreateChildControls()
        {
            var chkSimulation = new SimpleCheckBox()
            {
                Text = "Run as a simulation (dry-run mode)"
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("Executing a retention policy immediately will bypass any day/time window restriction.")),
                new SlimFormField("Options:", chkSimulation),
                new ActionButtonContainer(
                    new PostBackButtonLink()
                    {
                        InnerText = "Execute Policy",
                        ClickAsync = async () =>
                        {
                            // The checkbox state is passed as the simulation flag. The returned
                            // nullable id is unwrapped with Value and reused for the progress page
                            // URL.
                            int executionId = (await new DB.Context(false).Executions_CreateRetentionPolicyExecutionAsync(this.RetentionPolicyId, chkSimulation.Checked, null)).Value;
                            // The dispatcher is started only after the execution record has been
                            // created.
                            ServiceUtil.RunExecuter("Execution Dispatcher");

                            this.CloseModalWindow(ExecutionInProgressPage.BuildUrl(executionId));
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
