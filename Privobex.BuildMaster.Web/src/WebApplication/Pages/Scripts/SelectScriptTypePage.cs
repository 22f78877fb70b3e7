/*
 * Shows a modal pick list of the script kinds a user can create, with each item linking to
 * CreateScriptPage for that kind and the optional application. Access is checked twice against the
 * same two secured tasks, ScriptsView and LibrariesView, scoped by ApplicationId.
 * ValidatePrivileges rejects a user who holds neither task. CreateChildControls then uses each
 * task separately to show only the items it allows. A user with just one of the tasks reaches the
 * page but sees only that task's items.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [ModalPage(MinimumHeight = 430)]
    [PageTitle("Select Script Type")]
    [CanonicalUrl("/scripts/select-type")]
    internal sealed class SelectScriptTypePage : BuildMasterSimplePage, IPrivilegesValidator, ISecuredByApplication
    {
        /// <summary>
        /// The page opens if either task is granted; for example, a user with LibrariesView but not
        /// ScriptsView passes here and later sees only the two script-asset items.
        /// </summary>
        public void ValidatePrivileges()
        {
            bool canViewPlans = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsView, applicationId: this.ApplicationId);
            bool canViewLibraries = WebUserContext.CanPerformTask(BuildMasterSecuredTask.LibrariesView, applicationId: this.ApplicationId);

            // When both checks fail, the exception always names LibrariesView, whichever task was
            // checked first.
            if (!canViewPlans && !canViewLibraries)
                throw new SecuredTaskDeniedException(BuildMasterSecuredTask.LibrariesView, WebUserContext.UserInfo.Name);
        }

        /// <summary>
        /// A null applicationId is still passed to Arg, and ApplicationId is an optional
        /// query-string argument, so the page can be opened without an application.
        /// </summary>
        public static string BuildUrl(int? applicationId = null) => HttpArgumentProvider.BuildUrl<SelectScriptTypePage>(Arg("ApplicationId", applicationId));

        /// <summary>
        /// Scopes both permission checks and is forwarded unchanged to every CreateScriptPage link.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // These checks repeat the ones in ValidatePrivileges; here they set item visibility
            // instead of denying access.
            bool canViewPlans = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsView, applicationId: this.ApplicationId);
            bool canViewLibraries = WebUserContext.CanPerformTask(BuildMasterSecuredTask.LibrariesView, applicationId: this.ApplicationId);

            // Plans and modules depend on ScriptsView, while the PowerShell and shell assets
            // depend on LibrariesView. The two asset items share RaftItemType.Script and differ
            // only in the scriptType extension passed to CreateScriptPage.
            MainContent.Add(
                new PickList(
                    new PickListItem(
                        url: CreateScriptPage.BuildUrl(
                            itemType: RaftItemType.DeploymentPlan,
                            applicationId: this.ApplicationId
                        ),
                        title: "OtterScript Plan",
                        description: "Build and deployment plans written in OtterScript describe the steps, operations, or tasks used to build or deploy your applications."
                    )
                    {
                        Visible = canViewPlans
                    },
                    new PickListItem(
                        url: CreateScriptPage.BuildUrl(
                            itemType: RaftItemType.Module,
                            applicationId: this.ApplicationId
                        ),
                        title: "OtterScript Module",
                        description: "Modules are reusable, parameterized OtterScript functions that can be called from any other OtterScript plan or module."
                    )
                    {
                        Visible = canViewPlans
                    },
                    new PickListItem(
                        url: CreateScriptPage.BuildUrl(
                            itemType: RaftItemType.Script,
                            applicationId: this.ApplicationId,
                            scriptType: ".ps1"
                        ),
                        title: "PowerShell Script Asset",
                        description: "PowerShell script assets are PowerShell scripts (similar to PowerShell Modules) that can be executed via the PsCall operation in an OtterScript plan or module."
                    )
                    {
                        Visible = canViewLibraries
                    },
                    new PickListItem(
                        url: CreateScriptPage.BuildUrl(
                            itemType: RaftItemType.Script,
                            applicationId: this.ApplicationId,
                            scriptType: ".sh"
                        ),
                        title: "Shell Script Asset",
                        description: "Shell script assets are Bash/sh scripts that can be executed via the ShCall operation in an OtterScript plan or module."
                    )
                    {
                        Visible = canViewLibraries
                    }
                ),
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
