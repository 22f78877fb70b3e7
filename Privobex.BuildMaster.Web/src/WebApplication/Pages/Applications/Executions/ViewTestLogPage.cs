using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    /// <summary>
    /// One test of an execution's unit test results: its name, group, status and times.
    /// </summary>
    [ModalPage]
    [PageTitle("Unit Test")]
    [CanonicalUrl("/executions/test-log")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Application_ConfigureExecutions)]
    internal sealed class ViewTestLogPage : BuildMasterSimplePage, ISecuredByApplication, ISecuredByEnvironment
    {
        private readonly Lazy<PipelineStageTargetExecutions_Extended> buildExecution;

        public ViewTestLogPage()
        {
            this.buildExecution = new Lazy<PipelineStageTargetExecutions_Extended>(() => DB.Builds_GetPipelineStageTargetExecution(this.ExecutionId));
        }

        [QueryStringArgument]
        public int ExecutionId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string GroupName { get; set; }
        [QueryStringArgument]
        public int TestSequence { get; set; }

        public int? ApplicationId => this.buildExecution.Value.Application_Id;
        int? ISecuredByEnvironment.EnvironmentId => this.buildExecution.Value.Environment_Id;

        public static string BuildUrl(int executionId, string groupName, int? testSequence)
        {
            return HttpArgumentProvider.BuildUrl<ViewTestLogPage>(Arg("ExecutionId", executionId), Arg("GroupName", groupName), Arg("TestSequence", testSequence));
        }

        protected override void CreateChildControls()
        {
            var execution = this.buildExecution.Value;
            var test = DB.BuildTestResults_GetTestLog(this.ExecutionId, this.GroupName, this.TestSequence).FirstOrDefault()
                ?? throw new InvalidOperationException("Test " + this.TestSequence + " of execution " + this.ExecutionId + " does not exist.");

            this.Title = $"{execution.Application_Name} {execution.Release_Name} Build {execution.Build_Number}, {AH.CoalesceString(test.Group_Name, "(ungrouped)")} Unit Tests";

            var passed = test.TestStatus_Code == Data.Domains.TestStatusCodes.Passed;

            this.MainContent.Add(
                new StyledTable(
                    new StyledTableRow(new B("Test"), test.Test_Sequence + ": " + test.Test_Name),
                    new StyledTableRow(new B("Status"), Data.Domains.TestStatusCodes.GetName(test.TestStatus_Code)),
                    new StyledTableRow(new B("Test Started"), WUtil.FormatUtcDateTime(test.TestStarted_Date)),
                    new StyledTableRow(new B("Test Completed"), WUtil.FormatUtcDateTime(test.TestEnded_Date))
                ),
                new InfoBlock(passed ? "Test succeeded!" : "Test failed!")
                {
                    BlockType = passed ? InfoBlockType.Success : InfoBlockType.Error,
                    Solid = false
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
