/*
 * Modal that records one performance of a change control, optionally in a given environment, with
 * free-text notes. The change control is loaded lazily from the query id and also supplies
 * ApplicationId, so the application context comes from the record rather than from the URL. Before
 * building the form, the page admits the responsible user, a member of the responsible group, or
 * anyone with edit rights in that application. The Perform button writes the performance and
 * closes the modal.
 */
using System;
using System.Linq;
using System.Security;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Controls.Plugins;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.UserDirectories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls
{
    [Tag("change-controls")]
    [Privobex.Web.PageFree.ModalPage(Height = 300)]
    [ApplicationCanonicalUrl("/change-controls/perform")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    internal sealed class PerformChangeControlPage : ApplicationPageBase, IScopedByEnvironment
    {
        /// <summary>
        /// Shared by the ApplicationId override and CreateChildControls, so the record is fetched
        /// at most once per page instance; First() throws when the id matches nothing.
        /// </summary>
        private Lazy<ChangeControls_Extended> getChangeControl;

        public PerformChangeControlPage()
        {
            this.getChangeControl = new Lazy<ChangeControls_Extended>(() => DB.ChangeControls_GetChangeControl(this.ChangeControlId).ChangeControls_Extended.First());
        }

        /// <summary>
        /// Replaces the base application id with the change control's own, so ChangeControlId must
        /// already be bound from the query when this is first read.
        /// </summary>
        public override int ApplicationId => this.getChangeControl.Value.Application_Id;
        [QueryStringArgument] public int ChangeControlId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ExecutionId { get; set; }

        public static string BuildUrl(int applicationId, int changeControlId, int? environmentId = null, int? executionId = null) => BuildBaseUrl<PerformChangeControlPage>(applicationId, Arg(nameof(ChangeControlId), changeControlId), Arg(nameof(EnvironmentId), environmentId), Arg(nameof(ExecutionId), executionId));

        protected override void CreateChildControls()
        {
            var cc = this.getChangeControl.Value;

            // Type "U" matches only on an exact user name, and type "G" matches on group
            // membership; any other code grants nothing here. For example, type G with group name
            // X admits every member of X.
            bool permissionFromResponsible = (cc.PrincipalType_Code == "U" && cc.Principal_Name == WebUserContext.UserInfo.Name)
                || (cc.PrincipalType_Code == "G" && WebUserContext.UserInfo.IsMemberOfGroup(cc.Principal_Name));

            // Anyone else needs edit rights in the change control's application.
            if (!permissionFromResponsible && !WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditChangeControls, applicationId: cc.Application_Id))
                throw new SecurityException("User is not authorized to perform this change control.");

            // EnvironmentId is optional in the URL, so env may be null on the next lines.
            var env = DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.FirstOrDefault();
            this.Title = "Perform " + cc.ChangeControl_Name + " Change Control" + (env != null ? " in " + env.Environment_Name : "");

            var txtNotes = new ValidatingTextBox { DefaultText = "Unspecified", TextMode = TextBoxMode.MultiLine, Rows = 5 };

            var btnPerform = new PostBackButtonLink { InnerText = "Perform" + (env != null ? " in " + env.Environment_Name : "") };
            btnPerform.Click += (s, e) =>
            {
                // EnvironmentId is passed on even when null; in that case the title and button
                // text above leave out the environment name.
                DB.ChangeControls_PerformChangeControl(
                    this.ChangeControlId,
                    this.EnvironmentId,
                    txtNotes.Text
                );

                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new SlimFormField("Additional notes:", txtNotes),
                new ActionButtonContainer(
                    btnPerform,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
