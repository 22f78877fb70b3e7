/*
 * Builds a confirmation pop-up that deletes one environment, identified by the environmentId query
 * string. CreateChildControls looks the environment up first, then wires a delete button. The
 * button's click handler runs the delete procedure and then either closes the window toward the
 * environment overview or reveals an error box on the same page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Code;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("environments")]
    internal sealed class DeleteEnvironment : LegacyPopUpPageBase
    {
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { BuildMasterTasks.DeleteEnvironments }; }
        }

        protected override int EnvironmentId
        {
            get { return this.parseQueryStringId("environmentId", true); }
        }

        public DeleteEnvironment()
        {
            this.Title = "Delete Environment";
        }

        protected override void CreateChildControls()
        {
            // Loading the row here, before any controls are made, means a missing id stops the
            // page with an exception instead of offering a delete button for nothing.
            var environment = StoredProcs.Environments_GetEnvironment(EnvironmentId).ExecuteDataRow();
            if (environment == null)
                throw new InvalidOperationException("Environment not found.");

            // The title set in the constructor is only a fallback; here it is replaced with the
            // real name, for example "Delete QA Environment".
            this.Title = "Delete " + environment["Environment_Name"].ToString() + " Environment";

            // Hidden until a delete attempt fails, so a first view shows only the warning and the
            // buttons.
            var ctlError = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Visible = false
            };

            var btnDelete = new Button
            {
                CssClass = "button",
                Text = "Delete Environment"
            };
            btnDelete.Click += delegate
            {
                try
                {
                    StoredProcs.Environments_DeleteEnvironment(this.EnvironmentId)
                    .ExecuteNonQuery();

                    // Reached only if the delete call did not throw; the window closes and is
                    // pointed at the environment overview URL.
                    this.CloseWindow(EnvironmentOverviewPage.BuildUrl());
                }
                catch (Exception ex)
                {
                    // The exception text is appended to the box and the pop-up stays open, so the
                    // user can read it or try again.
                    ctlError.Add
                    (
                        "The environment could not be deleted. The exact message returned was: " + ex.Message
                    );
                    ctlError.Visible = true;
                }
            };

            // The error box is added first so any failure message appears above the warning.
            this.MainContent.Add
            (
                ctlError,
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Warning,
                    Controls =
                    {
                        new LiteralControl("Deleting an environment may cause build failures. You may undelete the environment later.")
                    }
                },
                new ActionButtonContainer(btnDelete, new CloseModalButtonLink())
            );
        }
    }
}
