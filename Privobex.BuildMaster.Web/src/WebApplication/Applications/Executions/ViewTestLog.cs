/*
 * Renders a pop-up report for one unit test of a build execution, identified by query string
 * values. On load it reads the execution row and the test log row through stored procedures. It
 * then writes a heading naming the application, release, build and test group. Finally it fills
 * the console div with a test heading, one div per line of result text and a closing pass or fail
 * line.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Executions
{
    /// <summary>
    /// Web page for showing the results of a test run
    /// </summary>
    [Tag("executions")]
    public class ViewTestLog : HereticalPopUpPageBase
    {
        // declared in aspx
        protected HtmlGenericControl divBodyHeading;
        protected HtmlGenericControl divConsole;
        
        /// <summary>
        /// Each of these reads the query string again on every access, so ExecutionId is parsed
        /// twice during one load.
        /// </summary>
        private int ExecutionId { get { return parseQueryStringId("executionId", true); } }
        private string GroupName { get { return Request.QueryString["groupName"]; } }
        private int TestSequence { get { return parseQueryStringId("testSequence", true); } }

        public ViewTestLog()
            : base()
        {
            this.Load += new EventHandler(ViewTestLog_Load);
        }

        private void ViewTestLog_Load(object sender, EventArgs e)
        {
            DataRow drExecution = StoredProcs.Builds_GetExecution(ExecutionId).ExecuteDataRow();

            DataRow dr = StoredProcs.BuildTestResults_GetTestLog(ExecutionId, GroupName, TestSequence).ExecuteDataRow();

            this.divBodyHeading.InnerText =
                string.Format("{0} {1} Build {2}, {3} Unit Tests",
                                 ApplicationContext.ApplicationRow["Application_Name"],
                              drExecution["Release_Name"],
                              drExecution["Build_Number"],
                              dr["Group_Name"]);

            HtmlGenericControl divTestHeading = new HtmlGenericControl("div");
            divTestHeading.Attributes["class"] = "TestHeading";
            divTestHeading.InnerText = string.Format("Test {0}: {1}", dr["Test_Sequence"], dr["Test_Name"]);
            divConsole.Add(divTestHeading);

            // Test_Result
            string testResult = dr["TestResult_Text"].ToString();

            // Only the exact Environment.NewLine sequence splits, and None keeps empty lines: on
            // Windows "a\r\n\r\nb" gives three divs, the middle one empty. A DBNull result
            // converts to an empty string and yields one empty div.
            foreach (string line in testResult.Split(new string[] { Environment.NewLine }, StringSplitOptions.None))
            {
                HtmlGenericControl divInformation = new HtmlGenericControl("div");
                divInformation.Attributes["class"] = "Information";
                divInformation.InnerText = line;
                divConsole.Add(divInformation);

            }
            HtmlGenericControl divStatus = new HtmlGenericControl("div");
            // Only the exact string "Y" counts as passed; "y", any other value or DBNull gets the
            // Error class and the failure text.
            divStatus.Attributes["class"] = (dr["TestPassed_Indicator"].Equals("Y")) ? "Information" : "Error";
            divStatus.InnerText = (dr["TestPassed_Indicator"].Equals("Y")) ? "Test succeeded!" : "Test failed!";
            divConsole.Add(divStatus);
        }

        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTask.ExecutionView }; } }
    }
}
