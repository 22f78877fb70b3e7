/*
 * Edits a CI project monitor's status list and variable filters through a form whose labels and
 * success status come from the CI service that matches the monitored resource type. Initialize
 * builds the controls and validators, BindToInstance maps the monitor's arrays onto the controls,
 * and WriteToInstance maps them back. These two methods must agree on the option values used as
 * markers.
 */
using System;
using System.Linq;
using Privobex.Extensibility.CIServers;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;

namespace Privobex.BuildMaster.Extensibility.ResourceMonitors
{
    public sealed class CIProjectMonitorEditor : ResourceMonitorEditor
    {
        private readonly Select ddlStatusFilter = new();
        private readonly AhTextInput txtStatusFilter = new();
        private readonly AhCheckboxInput chkVariableFilters = new();
        private readonly AhTextArea txtVariableFilters = new();
        private readonly SimplePageControl ctlEditor = new();

        /// <summary>
        /// Finds the CI service whose project type is exactly the editor's resource type, and
        /// throws when none matches.
        /// </summary>
        private CIService GetService()
        {
            foreach (var service in ExtensionsManager.GetCIServerServices())
            {
                if (this.ResourceType == service.ProjectType)
                    return service;
            }
            throw new ArgumentException("Service not found for " + this.ResourceType?.FullName + ".");
        }

        protected override ISimpleControl CreateEditorControl()
        {
            return this.ctlEditor;
        }
        protected override void Initialize(Type monitorType, Type resourceType)
        {
            ArgumentNullException.ThrowIfNull(resourceType, nameof(resourceType));

            base.Initialize(monitorType, resourceType);

            var serviceInfo = this.GetService();

            // The success option carries the service's own status value, while "_ahany" and
            // "_ahcustom" are markers that WriteToInstance turns into null or a custom list.
            this.ddlStatusFilter.Controls.Add(
                new Option("Only import successful builds", serviceInfo.BuildStatusSuccessValue),
                new Option("Import all builds, regardless of status", "_ahany"),
                new Option("Only import builds with certain statuses...", "_ahcustom")
            );

            this.txtStatusFilter.Placeholder = "e.g. SUCCESS, WARNING";
            this.txtStatusFilter.ServerValidateIfNullOrEmpty = true;
            // The status text is required only while the custom option is selected;
            // whitespace-only input counts as empty.
            this.txtStatusFilter.ServerValidate = val =>
            {
                if (ddlStatusFilter.SelectedValue == "_ahcustom" && string.IsNullOrEmpty(val?.Trim()))
                    return new ValidationResults(false, "Required");

                return true;
            };

            this.chkVariableFilters.LabelText = "Require certain values to trigger a build import";
            this.txtVariableFilters.Placeholder = "Enter one filter per line (wildcard values okay), e.g. \nmyEnv.ImportMe=true\nsomeOtherVar=*";
            this.txtVariableFilters.Rows = 4;
            this.txtVariableFilters.ServerValidateIfNullOrEmpty = true;
            // The filter text is required only while the checkbox is checked.
            this.txtVariableFilters.ServerValidate = val =>
            {
                if (chkVariableFilters.Checked && string.IsNullOrEmpty(val?.Trim()))
                    return new ValidationResults(false, "Required");

                return true;
            };

            // Each text field sits in a Hideable that is shown only for the custom option or a
            // checked box.
            this.ctlEditor.Controls.Add(
                new SlimFormField(serviceInfo.ServiceName + " Build status:",
                    new Div(ddlStatusFilter),
                    new Hideable(new Div(txtStatusFilter)) { Hideable.ShowIf(ddlStatusFilter, "_ahcustom") }
                ),
                new SlimFormField(serviceInfo.ServiceName + " " + serviceInfo.VariablesDisplayName + ":",
                    new Div(chkVariableFilters),
                    new Hideable(new Div(txtVariableFilters)) { Hideable.ShowIfChecked(chkVariableFilters) }
                )
            );
        }
        public override void BindToInstance(object instance)
        {
            var md = (CIProjectMonitor)instance;
            var serviceInfo = this.GetService();

            // A list holding just the success value selects the success option, and null selects
            // any. Every other list, including an empty one, selects custom, so a custom entry of
            // exactly the success value reopens as the success option.
            this.ddlStatusFilter.SelectedValue = md?.StatusNames switch
            {
                [var x] when x == serviceInfo.BuildStatusSuccessValue => serviceInfo.BuildStatusSuccessValue,
                null => "_ahany",
                _ => "_ahcustom"
            };

            this.txtStatusFilter.Value = string.Join(",", md?.StatusNames ?? []);

            // The checkbox shows whether filters exist at all, so an empty array still shows as
            // checked.
            this.chkVariableFilters.Checked = md?.VariableFilters != null;
            this.txtVariableFilters.Value = string.Join("\n", md?.VariableFilters ?? []);
        }
        public override void WriteToInstance(object instance)
        {
            var md = (CIProjectMonitor)instance;
            // Custom text " SUCCESS, ,WARNING" becomes [SUCCESS, WARNING], because entries are
            // trimmed and blanks dropped. The success option stores a one-element list holding the
            // service's value.
            md.StatusNames = this.ddlStatusFilter.SelectedValue switch
            {
                "_ahany" => null,
                "_ahcustom" => [.. this.txtStatusFilter.Value.Split(',').Select(r => r.Trim()).Where(r => !string.IsNullOrWhiteSpace(r))],
                _ => [this.ddlStatusFilter.SelectedValue]
            };

            // Lines are split on "\n" and trimmed, which also strips a trailing "\r" from Windows
            // line endings. An unchecked box stores null rather than an empty array.
            md.VariableFilters = this.chkVariableFilters.Checked 
                ? [.. this.txtVariableFilters.Value.Split("\n").Select(r => r.Trim()).Where(r => !string.IsNullOrWhiteSpace(r))]
                : null;
        }
    }
}
