/*
 * Lists the resource credentials that belong to the current application in a table, optionally
 * narrowed to one credential type by the Type query-string value. A full page build loads the
 * application's credentials, shows an info box when there are none, and places the table between
 * the settings tabs and a create button. A partial render queries the credentials again and writes
 * only the table HTML. Both paths filter by ApplicationId first and then share BuildTable, so
 * filtering and row layout stay the same in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [ApplicationCanonicalUrl("/credentials")]
    [PageTitle("Resource Credentials")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.CredentialsView)]
    internal sealed class ApplicationCredentialsOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// When null or empty, every credential type is listed. Otherwise only rows whose type name
        /// equals this value exactly are kept.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }

        public static string BuildUrl(int applicationId, string type = null)
        {
            // A null type leaves the Type argument unset, so the page opens unfiltered.
            return BuildBaseUrl<ApplicationCredentialsOverviewPage>(applicationId, Arg("Type", type));
        }

        private static object GetDescription(Credentials_Extended c)
        {
            // Building the description can throw for an individual credential. Catching here makes
            // that row show the error message instead of failing the whole table. A null
            // description yields an empty literal through the null-conditional call.
            try
            {
                return new LiteralHtml(Factory.CreateResourceCredentials(c).GetDescription()?.ToHtml());
            }
            catch (Exception ex)
            {
                return new Span("Error loading: ", new I(ex.Message));
            }
        }

        private StyledTable BuildTable(IList<Credentials_Extended> credentials)
        {
            // For example, Type "X" keeps only rows whose CredentialType_Name is "X", and an empty
            // Type keeps every row.
            var filtered = credentials
                .Where(c => string.IsNullOrEmpty(this.Type) || c.CredentialType_Name == this.Type)
                .ToList();

            return new StyledTable(
                new StyledTableHeaderRow("Name", "Description", "Type", "Function Usage", "Environment", ""),
                filtered.Select(c =>
                    new StyledTableRow(
                        new ModalHyperLink(Credentials.EditCredentialPage.BuildUrl(c.Credential_Id, null, this.ApplicationId), c.Credential_Name),
                        GetDescription(c),
                        c.CredentialType_Name,
                        (bool)c.AllowFunctionAccess_Indicator ? new InfoBlock("Allowed") { BlockType = InfoBlockType.Information, Solid = false } : new InfoBlock("Prevented") { BlockType = InfoBlockType.Exception, Solid = false },
                        new InlineButtonContainer(GetEnvironmentButton(c)) { Small = true },
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                Href = DeleteCredentialPage.BuildUrl(c.Credential_Id)
                            }
                        )
                    )
                ),
                new StyledTableRow(
                    new StyledTableCell("There are no resource credentials that match the specified criteria.")
                    {
                        ColumnSpan = 5,
                        Visible = filtered.Count == 0
                    }
                )
            )
            {
                // The table is hidden only when the application has no credentials at all. When
                // credentials exist but none match Type, the table stays visible and its
                // placeholder row appears instead.
                ID = "tblCredentials",
                Visible = credentials.Any()
            };
        }

        private object GetEnvironmentButton(Credentials_Extended c)
        {
            // A credential without an environment is shown with an italic "(any)" label.
            if (!c.Environment_Id.HasValue)
            {
                return new I("(any)");
            }

            return c.Environment_Name;
        }

        protected override void PartialRender(SlimHtmlTextWriter writer, string data)
        {
            // Reloads the credentials on each partial request and writes just the table, without
            // the banner, tabs or info box.
            this.BuildTable(DB.Credentials_GetCredentials().Where(c => c.Application_Id == this.ApplicationId).ToList()).WriteHtml(writer);
        }

        protected override void CreateChildControls()
        {
            // Same application filter as PartialRender, so both renders start from the same rows
            // before BuildTable applies the Type filter.
            var credentials = new DB.Context(false).Credentials_GetCredentials().Where(c => c.Application_Id == this.ApplicationId).ToList();

            var info = new InfoBox(
                InfoBoxType.Information,
                "No resource credentials exist. Resource credentials store information that is used to provide access to a particular resource, such as GitLab, TeamCity, or any HTTP Connection. See our ",
                new A("https://docs.vendor.example/docs/buildmaster/administration/resource-credentials?utm_source=buildmaster&utm_medium=tutorial&utm_campaign=buildmaster6", "documentation")
                 {
                     Target = "_blank"
                 },
                " for more information.")
            {
                // The visibility test is the inverse of the table's own check, so exactly one of
                // the info box and the table is shown.
                Visible = !credentials.Any()
            };
            var table = this.BuildTable(credentials);

            // Order here is display order: banner first, then tabs, the info box or table, and
            // finally the create button.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Credentials, this.ApplicationId),
                    info,
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(Credentials.SelectCredentialTypePage.BuildUrl(this.ApplicationId), "Create Credential")
                    )
                )
           );
        }
    }
}
