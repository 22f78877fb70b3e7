/*
 * Renders a pop-up form that creates an environment from a typed name, or restores an existing
 * environment of the same name, then redirects to that environment's servers page.
 * CreateChildControls builds three things: a name box whose server validator rejects names already
 * returned by the environments query, a create button whose click handler acts only once the page
 * is valid, and a hidden license error box. When the license does not mark environments as
 * unlimited and three or more exist, the error box is shown and the form and button are hidden.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Environments.Servers;
using Privobex.Data;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;
using Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Servers;
namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [Tag("environments")]
    internal sealed class AddNewEnvironment : LegacyPopUpPageBase
    {
        /// <summary>
        /// Opening this page requires the environment-server execute task.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.EnvironmentServerExecute }; }
        }

        public AddNewEnvironment()
        {
            this.Title = "Add New Environment";
        }

        protected override void CreateChildControls()
        {
            var nameBox = new ValidatingTextBox
            {
                Required = true,
                Width = 270
            };
            // The comparison ignores case, so "qa" fails validation when "QA" already exists; an
            // empty environment list lets any name pass.
            nameBox.ServerValidate += (s, e) 
                => e.IsValid = StoredProcs.Environments_GetEnvironments(null).Execute().Where(env => string.Equals(env.Environment_Name, nameBox.Text, StringComparison.OrdinalIgnoreCase)).Count() == 0;

            var maxMsg = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Controls = { new System.Web.UI.LiteralControl("The current license does not permit more than 3 environments.")},
                Visible = false
            };

            var btnCreate = new System.Web.UI.WebControls.Button()
            {
                Text = "Create Environment",
                CssClass="button"
            };
            btnCreate.Click += (s, e) =>
            {
                // This relies on ServerValidate having run first, so a duplicate name or an empty
                // required box stops here with no database call.
                if (!this.Page.IsValid)
                    return;

                // This matches the name case-insensitively against the extended environment list,
                // queried with both indicators set to Yes. The first match, if any, decides
                // between undeleting it and creating a new environment.
                var existing = DB.Environments_GetEnvironmentsAndServers((YNIndicator)YN.Yes, (YNIndicator)YN.Yes).Environments_Extended.Where(
                    env => string.Equals(env.Environment_Name, nameBox.Text, StringComparison.OrdinalIgnoreCase)
                ).FirstOrDefault();
                if (existing == null)
                {
                    var envProc = StoredProcs.Environments_CreateOrUpdateEnvironment(nameBox.Text);
                    var envId = envProc.Execute();

                    // The cache is invalidated only on the create path; the undelete branch
                    // redirects without it.
                    WebUserContext.InvalidateCache();

                    // envId.Value is the id returned by the create procedure.
                    Response.Redirect(EnvironmentServersPage.BuildUrl(envId.Value));
                }
                else
                {
                    // A name match reuses the existing id instead of inserting a second
                    // environment with that name.
                    StoredProcs.Environments_UndeleteEnvironment(existing.Environment_Id).ExecuteNonQuery();

                    Response.Redirect(EnvironmentServersPage.BuildUrl(existing.Environment_Id));
                }
            };

            var inputGroup = new FormFieldGroup(
                "Environment Name",
                "The Environment Name is used to identify one environment from another, and is generally one of Integration, Development, QA, UAT, Production, etc.",
                true,
                new StandardFormField("Environment Name", nameBox)
            );

            // Emits a jQuery ready handler that puts focus in the name box, addressed by its
            // client id.
            AdditionalHeadContent.Add(
                new RenderJQueryDocReadyDelegator(w => w.WriteLine("$('#{0}').focus();", nameBox.ClientID))
            );

            this.MainContent.Add(
                maxMsg,
                inputGroup,
                new ActionButtonContainer(btnCreate, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );

            // A null license value is treated like false, so only an explicit true skips the count
            // check.
            bool? unlimited = LicensingInformation.Instance.EnvironmentsUnlimited;
            if (unlimited != true)
            {
                // Counts every row returned for a null filter. With 3 environments, 3 >= 3 hides
                // the form; with 2, it stays visible.
                if (StoredProcs.Environments_GetEnvironments(null).ExecuteDataTable().Rows.Count >= 3)
                {
                    maxMsg.Visible = true;
                    inputGroup.Visible = false;
                    btnCreate.Visible = false;
                }
            }
        }
    }
}
