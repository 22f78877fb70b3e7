using Privobex.BuildMaster.Web.WebApplication.Resources;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit
{
    /// <summary>
    /// Renders the picker for a Release status
    /// </summary>
    internal sealed class ReleaseStatusPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource => WebResources.buildmaster.genericbuildmasterpicker.releasestatuspicker_js;

        protected override object GetInputArguments() => new
        {
            apps = GetApplications(),
            statuses = ReleaseStatus.ToArray(),
            urls = AjaxMethods.Urls
        };
    }

    /// <summary>
    /// Renders the picker for an Execution status
    /// </summary>
    internal sealed class ExecutionStatusPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource => WebResources.buildmaster.genericbuildmasterpicker.executionstatuspicker_js;

        protected override object GetInputArguments() => new
        {
            apps = GetApplications(),
            statuses = ExecutionStatus.ToArray(),
            urls = AjaxMethods.Urls
        };
    }
}
