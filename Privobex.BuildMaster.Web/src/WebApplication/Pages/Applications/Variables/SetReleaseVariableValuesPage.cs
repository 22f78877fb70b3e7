/*
 * Modal page for setting one release's variable values, addressed by application and release IDs
 * in the query string. The release is looked up lazily and its template's release variables feed a
 * prompt control. The Save button writes every prompted value to the database and then closes the
 * modal. When the prompt has no variables, a notice linking to the variables overview page is
 * shown instead of the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Variables;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Variables
{
    [CanonicalUrl("/variables/set-release-values")]
    [ModalPage]
    [SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ReleaseManage)]
    [Tag("variables")]
    [PageTitle("Set Release Variable Values")]
    internal sealed class SetReleaseVariableValuesPage : BuildMasterPage, IScopedByApplication
    {
        /// <summary>
        /// Deferred release lookup. The query runs on the first read of Value, using ApplicationId
        /// and ReleaseId as they are at that moment, and the result is then cached.
        /// </summary>
        private readonly Lazy<Privobex.BuildMaster.Data.Tables.Releases_Extended> getRelease;

        public SetReleaseVariableValuesPage()
        {
            // FirstOrDefault yields null when no release of this application has a matching ID.
            this.getRelease = new Lazy<Privobex.BuildMaster.Data.Tables.Releases_Extended>(() => 
                DB.Releases_GetReleases(this.ApplicationId).FirstOrDefault(r => r.Release_Id == this.ReleaseId)
            );
        }

        [QueryStringArgument]
        public int ApplicationId { get; set; }
        [QueryStringArgument]
        public int ReleaseId { get; set; }

        int? IScopedByApplication.ApplicationId => this.ApplicationId;

        public static string BuildUrl(int applicationId, int releaseId)
        {
            // For example, BuildUrl(3, 17) passes ApplicationId=3 and ReleaseId=17 as the page's
            // arguments.
            return BuildBaseUrl<SetReleaseVariableValuesPage>(Arg("ApplicationId", applicationId), Arg("ReleaseId", releaseId));
        }

        protected override void CreateChildControls()
        {
            // A missing template falls back to an empty list, so the prompt always receives a
            // list. The value context carries the application and release IDs, with its last two
            // slots null.
            var ctlVariables = new VariablesPrompt(Privobex.BuildMaster.Applications.ReleaseTemplate.LoadFromRaft(this.ApplicationId, getRelease.Value.ReleaseTemplate_Name).ReleaseTemplate?.ReleaseVariables ?? new List<Privobex.BuildMaster.Applications.TemplateVariable>(), new Privobex.Extensibility.ListVariableSources.ValueEnumerationContext(this.ApplicationId, this.ReleaseId, null, null));

            var lbUpdate = new PostBackButtonLink
            {
                InnerText = "Save"
            };

            lbUpdate.Click += (s, e) =>
            {
                // Read inside the handler so it reflects what the prompt holds when Save is
                // clicked.
                var values = ctlVariables.Variables;
                // One context serves all writes and is disposed after the loop.
                using (var context = new DB.Context())
                {
                    foreach (var val in values)
                    {
                        // Splits each prompt entry into the name, type code and value that the
                        // database call needs.
                        var varprops = Privobex.BuildMaster.Util.Variables.ExtractVariableData(val.Key, val.Value);
                        // Create-or-update means a variable that already exists is overwritten
                        // rather than duplicated.
                        context.Variables_CreateOrUpdateReleaseVariable(getRelease.Value.Release_Id, varprops.Name.Name, varprops.VariableTypeCode, (Privobex.Data.VarBinaryInput?)varprops.Value, false, false);
                    }
                }

                // Runs only after every write has finished and the context is disposed.
                this.CloseModalWindow(false);
            };

            // The info box and the form field use opposite Visible conditions, so exactly one of
            // them is shown.
            this.MainContent.Add(
                new InfoBox(new P("There are no release variables to set, visit the ", new A(VariablesOverviewPage.BuildUrl(this.ApplicationId), "Configuration Variables") { Target = "_parent" }, " page to add some."))
                {
                    BoxType = InfoBoxType.Information,
                    Visible = !ctlVariables.HasVariables
                },
                new SlimFormField("Release variables", ctlVariables)
                {
                    Visible = ctlVariables.HasVariables
                },
                new ActionButtonContainer(
                    lbUpdate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
