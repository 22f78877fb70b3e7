/*
 * Provides the web form for a Git repository monitor's branch filter and pull-request option.
 * Initialize builds both fields into ctlEditor, which CreateEditorControl returns. BindToInstance
 * copies a monitor's values into the inputs, and WriteToInstance copies them back.
 * BindToInitialValues can also prefill only the filter.
 */
using Privobex.Extensibility.SecureResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    public sealed class GitRepositoryMonitorEditor : BuildMasterResourceMonitorEditor
    {
        private readonly AhTextInput txtBranchFilter = new AhTextInput();
        private readonly AhCheckboxInput chkOnlyPullRequests = new AhCheckboxInput();
        private readonly SimplePageControl ctlEditor = new SimplePageControl();

        protected override ISimpleControl CreateEditorControl() => this.ctlEditor;

        /// <summary>
        /// The base setup runs first, and then the fields are added. The placeholder examples show
        /// the exact-name and trailing-star forms that MatchesFilter accepts.
        /// </summary>
        protected override void Initialize(Type monitorType, Type resourceType)
        {
            base.Initialize(monitorType, resourceType);

            this.txtBranchFilter.Placeholder = "e.g., \"master\", \"release/6.*\", \"feature/*\"";

            this.chkOnlyPullRequests.LabelText = "Only monitor branch when a pull request is open";

            this.ctlEditor.Controls.Add(
                new SlimFormField("Branch filter:", this.txtBranchFilter),
                new SlimFormField("Options:", new SimpleHtml.Div(this.chkOnlyPullRequests))
            );
        }

        public override void BindToInitialValues(string[] initialValues)
        {
            // Only the first value is used; an empty array leaves the filter as it was.
            if (initialValues.Length > 0)
                this.txtBranchFilter.Value = initialValues[0];
        }

        public override void BindToInstance(object instance)
        {
            var monitor = (GitRepositoryMonitor)instance;

            this.txtBranchFilter.Value = monitor.BranchFilter;
            this.chkOnlyPullRequests.Checked = monitor.OnlyPullRequests;
        }

        public override void WriteToInstance(object instance)
        {
            var monitor = (GitRepositoryMonitor)instance;

            // Text is stored as entered; an empty filter means the monitor matches every branch.
            monitor.BranchFilter = this.txtBranchFilter.Value;
            monitor.OnlyPullRequests = this.chkOnlyPullRequests.Checked;
        }
    }
}
