/*
 * Lists resource credentials in a table, filtered by an optional credential type from the query
 * string and by whether the user may manage credentials for each row's application and
 * environment. CreateChildControls builds the full page: a banner with a type dropdown bound to
 * the table through a SimpleFilter, message boxes for when no credentials exist, and a create
 * button chosen by the user's permissions. PartialRender re-renders only the table. Both paths go
 * through BuildTable, so they apply the same filters. GetDescription and GetScope format
 * individual cells of each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.CredentialResolvers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builder;
using Privobex.Security;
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
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.BuildMaster.Web.WebApplication.Controls;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials
{
    [CanonicalUrl("/administration/credentials")]
    [PageTitle("Resource Credentials")]
    internal sealed class CredentialsOverviewPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// The page-level check is deliberately empty. Access is instead narrowed row by row in
        /// BuildTable, where non-admins see only credentials whose scope they may manage.
        /// </summary>
        public void ValidatePrivileges()
        {
            // no op; the entire page will be if the user has this perm; otherwise, show only environment- and application-scoped items
        }

        /// <summary>
        /// Null or empty means every type is listed. Any other value must equal CredentialType_Name
        /// exactly.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }

        /// <summary>
        /// With the default null, the URL carries no type and leads to the unfiltered list.
        /// </summary>
        public static string BuildUrl(string type = null)
        {
            return HttpArgumentProvider.BuildUrl<CredentialsOverviewPage>(Arg("Type", type));
        }

        /// <summary>
        /// Builds the resolver object for the credential and renders its description as HTML. Any
        /// exception thrown while creating or describing it is caught, so one broken credential
        /// shows "Error loading:" with the message in its own cell instead of failing the whole
        /// table.
        /// </summary>
        private static object GetDescription(Credentials_Extended c)
        {
            try
            {
                return new LiteralHtml(Factory.CreateResourceCredentials(c).GetDescription()?.ToHtml());
            }
            catch (Exception ex)
            {
                return new Span(new object[]
                {
                    "Error loading: ",
                    new I(ex.Message)
                });
            }
        }

        private StyledTable BuildTable(IList<Credentials_Extended> credentials, bool isAdmin)
        {
            // The type filter runs first, then the permission filter. Admins keep every matching
            // row; other users keep a row only when CanPerformTask passes for that row's
            // application and environment ids, either of which may be null.
            var tableCredentials = credentials.Where(c => string.IsNullOrEmpty(this.Type) || c.CredentialType_Name == this.Type)
                    .Where(c => isAdmin || WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageResourceCredentials, null, c.Application_Id, c.Environment_Id))
                    .ToList();

            // The message row is always added but is visible only when filtering left zero rows.
            return new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "Description",
                    "Type",
                    "Function Usage",
                    "Scope",
                    ""
                ),
                tableCredentials.Select(c => new StyledTableRow(
                    new ModalHyperLink(EditCredentialPage.BuildUrl(c.Credential_Id), c.Credential_Name),
                    GetDescription(c),
                    c.CredentialType_Name,
                    (bool)c.AllowFunctionAccess_Indicator ? new InfoBlock("Allowed") { BlockType = InfoBlockType.Success, Solid = false } : new InfoBlock("Prevented") { BlockType = InfoBlockType.Error, Solid = false },
                    new InlineButtonContainer(GetScope(c)) { Small = true },
                    new ActionButtonContainer(new SmallDeleteButton { Href = DeleteCredentialPage.BuildUrl(c.Credential_Id) })
                )),
                new StyledTableRow(
                    new StyledTableCell("There are no resource credentials that match the specified criteria.") { ColumnSpan = 5, Visible = tableCredentials.Count == 0 }
                )
            )
            {
                // Visibility depends on the unfiltered list. For example, if three credentials
                // exist but none match the chosen type, the table stays visible and shows the
                // message row; only when there are no credentials at all is the table hidden and
                // the info boxes shown instead.
                ID = "tblCredentials",
                Visible = credentials.Any()
            };
        }

        /// <summary>
        /// Four cases: no application and no environment gives italic "System"; environment only
        /// gives the plain environment name; application only gives a link to its overview; both
        /// give that link followed by the italic environment name in parentheses.
        /// </summary>
        private object GetScope(Credentials_Extended c)
        {
            if (!c.Application_Id.HasValue)
            {
                return c.Environment_Id.HasValue ? (object)c.Environment_Name : new I("System");
            }
            else
            {
                if (c.Environment_Id.HasValue)
                {
                    return new Span(new object[]
                    {
                        new A(ApplicationOverviewPage.BuildUrl(c.Application_Id.Value), c.Application_Name),
                        new I(" (" + c.Environment_Name + ")")
                    });
                }
                return new A(ApplicationOverviewPage.BuildUrl(c.Application_Id.Value), c.Application_Name);
            }
        }

        /// <summary>
        /// Reloads the credentials and re-evaluates admin status on every call, so the partially
        /// rendered table matches what CreateChildControls would build.
        /// </summary>
        protected override void PartialRender(SlimHtmlTextWriter writer, string data)
        {
            var isAdmin = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageResourceCredentials);
            BuildTable(
                    DB.Credentials_GetCredentials(),
                    isAdmin)
                .WriteHtml(writer);
        }

        protected override void CreateChildControls()
        {
            var isAdmin = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageResourceCredentials);
            // Environment ids are read once so that each application can be paired with every
            // environment below.
            var environmentIds = new DB.Context(false).Environments_GetEnvironments().Select(e => e.Environment_Id).ToArray();
            // True if the user may manage credentials for at least one application and environment
            // pair; Any stops at the first pass. For example, 2 applications and 3 environments
            // mean at most 6 permission checks.
            var hasAnyAuthorizedApplications = new DB.Context(false)
                .Applications_GetApplications(null, false)
                .SelectMany(a => environmentIds, (a, e) => new { a, e })
                .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageResourceCredentials, null, a.a.Application_Id, a.e))
                .Select(a => a.a)
                .Any();

            var credentials = DB.Credentials_GetCredentials();
            var credentialsTable = this.BuildTable(credentials, isAdmin);

            // Options come from the types of all loaded credentials, including rows hidden by
            // permissions. They are sorted and de-duplicated. The leading "any" option has an
            // empty value, which the Type filter treats as no filter.
            var ddlType = new Select(new Option("any", ""), from t in credentials.Select(c => c.CredentialType_Name).OrderBy(t => t).Distinct()
                                                         select new Option(t, t));

            // Binds the dropdown to the Type query argument so that changing it refreshes the
            // credentials table.
            this.HeadContent.Add(new SimpleFilter(credentialsTable) { { "Type", ddlType } });

            // Exactly one of the two create buttons can be visible. Admins start at choosing a
            // credential type; non-admins with at least one authorized application start at
            // choosing a scope, and everyone else gets no button.
            this.MainContent.Add(new ISimpleControl[]
            {
                new Banner(
                    new BannerSection(
                        new Breadcrumb
                        {
                            {"Administration", AdministrationOverviewPage.BuildUrl()}
                        },
                        new H1("Resource Credentials")
                    ),
                    new BannerSection(
                        "Type:",
                        ddlType
                    )
                ),
                new ContentContainer
                {
                    new InfoBox(
                        "Your user account is not permitted to view resource credentials for any applications. Resource credentials store information that is used to provide access to a particular resource. See our ",
                        new A("https://docs.example/resource-credentials", "documentation") { Target = "_blank" }, " for more information.")
                    {
                        // Shown only when no credentials exist and the user has no authorized
                        // application pair.
                        BoxType = InfoBoxType.Warning,
                        Visible = credentials.Any() == false && hasAnyAuthorizedApplications == false
                    },
                    new InfoBox(
                        "No resource credentials were found accessible to your account. Resource credentials store information that is used to provide access to a particular resource. See our ",
                        new A("https://docs.example/resource-credentials", "documentation") { Target = "_blank" }, " for more information.")
                    {
                        // Shown instead of the warning when no credentials exist but the user is
                        // authorized for some application pair.
                        BoxType = InfoBoxType.Information,
                        Visible = credentials.Any() == false && hasAnyAuthorizedApplications == true
                    },
                    credentialsTable,
                    new ActionButtonContainer( 
                        new OpenModalButtonLink(SelectCredentialTypePage.BuildUrl(), "Create Credential") ) { Visible = isAdmin },
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectCredentialScopePage.BuildUrl(), "Create Credential") ) { Visible = (isAdmin == false) && (hasAnyAuthorizedApplications == true) }
                }
            });
        }
    }
}
