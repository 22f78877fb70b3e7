/*
 * Renders an administration page that lists security privileges, filtered by principal type and
 * directory provider. CreateChildControls builds two SlimFilter drop-downs and fills the directory
 * list from the directory providers. It then picks the directory from the query string or the
 * configured default and passes both selections to Security_GetPrivileges. Each returned row is
 * wrapped in a PrivilegeInfo, which derives the icons, access text and scope text, and becomes a
 * table row with a delete button. The filter and table go into MainContent under a breadcrumb,
 * along with an empty-result message and an add link that carries the selected directory.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Configuration;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Applications;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
    [Tag("security")]
    [PageTitle("Manage Privileges")]
    [SecuredTaskRequired(SecuredTask.Security_ManagePrivileges)]
    [CanonicalUrl("/administration/security/privileges")]
    internal sealed class PrivilegesPage : CanonicalPageBase
    {
        /// <summary>
        /// Optional directory provider id read from the query string; when present it overrides the
        /// configured default in the directory filter.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? DirectoryProviderId { get; set; }

        /// <summary>
        /// Returns the URL to this page.
        /// </summary>
        public static string BuildUrl(int? directoryProviderId = null)
        {
            // The argument name is taken from the DirectoryProviderId property so the page reads
            // it back as that query string argument.
            return BuildBaseUrl<PrivilegesPage>(
                Arg(nameof(DirectoryProviderId), directoryProviderId)
            );
        }

        public override ResourceVersion TargetClientResourceVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq161;
            }
        }

        protected override void CreateChildControls()
        {
            // Both drop-downs are bound to this filter, and their selected values are what the
            // privilege query below is run with.
            var slimFilter = new SlimFilter();

            // U and G are principal type codes; they are passed to the privilege query and also
            // end up in the principal icon file names.
            var ddlUserOrGroup = new SlimFilterDropDown(slimFilter)
            {
                ID = "ddlUserOrGroup",
                Items = {
                     new ListItem("all", ""), 
                     new ListItem("User", "U"), 
                     new ListItem("Group", "G")
                }
            };

            // Its selection must be set before the privilege query reads SelectedValue further
            // down.
            var ddlDirectory = new SlimFilterDropDown(slimFilter) { ID = "ddlDirectory" };
            // Each directory provider becomes an item whose value is its numeric id, which is
            // later parsed with int.Parse and placed in the add link.
            ddlDirectory.Items.AddRange(
                StoredProcs.Providers_GetProviders(ProviderTypes.Directory, null, null)
                          .Execute()
                          .Select(
                                p => new ListItem(p.Provider_Name, p.Provider_Id.ToString())
                          )
                          .ToArray()
            );

            // An explicit query string provider wins; otherwise the configured default directory
            // is preselected.
            if (this.DirectoryProviderId.HasValue)
                ddlDirectory.SelectedValue = this.DirectoryProviderId.Value.ToString();
            else
                ddlDirectory.SelectedValue = CoreExConfig.DirectoryProvider.ToString();

            // add filter controls to slimFilter's container control
            slimFilter.Controls.Add(
                new H3("Privilege Filter:"),
                new Span("Show"),
                ddlUserOrGroup,
                new Span("privileges for the"),
                ddlDirectory,
                new Span("directory.")
            );

            // Five header cells; the full-width rows below read this count from the first row, so
            // their spans follow any change to the columns.
            StyledTable table = new StyledTable()
                .AddHeaderRow()
                .AddHeaderCell("Principal")
                .AddHeaderCell("Role")
                .AddHeaderCell("Scope")
                .AddHeaderCell("Access")
                .AddHeaderCell(string.Empty);

            // Throws if the selected directory value is not an integer, e.g. when no directory
            // providers exist. The "all" option maps to null so every principal type is returned.
            var privileges =
                StoredProcs.Security_GetPrivileges(int.Parse(ddlDirectory.SelectedValue), ddlUserOrGroup.SelectedValue.NullIf(string.Empty)).Execute();

            // Each stored procedure row is wrapped once in PrivilegeInfo, which precomputes every
            // value the row displays.
            foreach (var privilegeInfo in privileges.Select(p => new PrivilegeInfo(p)))
            {
                // The last cell's delete button opens DeletePrivilegePage for this privilege id in
                // a modal 300 high.
                table.AddRow()
                    .AddCell(privilegeInfo.PrincipalImage, new Spacer(), new Span(privilegeInfo.Principal))
                    .AddCell(privilegeInfo.Role)
                    .AddCell(privilegeInfo.Scope)
                    .AddCell(privilegeInfo.AccessImage, new Spacer(), new Span(privilegeInfo.Access))
                    .AddCell(
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                NavigateUrl = DeletePrivilegePage.BuildUrl(privilegeInfo.ID),
                                ModalHeight = 300
                            }
                        )
                    );
            }
            // Spans the header's five columns so the message fills the row.
            if (!privileges.Any())
                table.AddRow().AddCell("No privileges were found that match the filter criteria.").ColSpanLastCell(table.Rows[0].Cells.Count);

            // The add link passes the currently shown directory, so new privileges default to it.
            table.AddRow().AddCell(
                new ActionButtonContainer(
                    new OpenModalButtonLink
                    {
                        InnerText = "Add Privilege",
                        Href = string.Format("privilege?providerId={0}", ddlDirectory.SelectedValue),
                        ModalHeight = 500
                    }
                )
            ).ColSpanLastCell(table.Rows[0].Cells.Count);

            // The breadcrumb's last entry has no URL.
            MainContent.Add(
                new Breadcrumb { { "Admin", AdminOverviewPage.BuildUrl() }, { "Manage Privileges", string.Empty } },
                slimFilter,
                table
            );
        }

        /// <summary>
        /// Display projection of one Privileges_Extended row; every value is set in the constructor
        /// and is read-only outside the class.
        /// </summary>
        private sealed class PrivilegeInfo
        {
            /// <summary>
            /// Privilege id, used only to build the delete URL.
            /// </summary>
            public int ID { get; private set; }

            public Image PrincipalImage { get; private set; }
            public string Principal { get; private set; }
            public string Role { get; private set; }
            public string Scope { get; private set; }
            /// <summary>
            /// Success for code G and Failed for code D.
            /// </summary>
            public StatusImage AccessImage { get; private set; }
            public string Access { get; private set; }

            /// <summary>
            /// The access icon and the access text are both derived from PrivilegeType_Code, but
            /// through different mappings.
            /// </summary>
            public PrivilegeInfo(Privileges_Extended privilege)
            {
                // Codes other than G or D are not mapped here; the Access text treats anything but
                // G as Denied.
                StatusImage.Statuses accessStatusImage = privilege.PrivilegeType_Code.Decode<StatusImage.Statuses>(
                    "G", StatusImage.Statuses.Success, // granted
                    "D", StatusImage.Statuses.Failed   // denied
                );

                this.ID = privilege.Privilege_Id;
                this.AccessImage = new StatusImage { Status = accessStatusImage };
                this.Access = privilege.PrivilegeType_Code.Equals("G") ? "Granted" : "Denied";
                this.Principal = privilege.Principal_Name;
                // The icon file name is built from the principal type code, e.g. U gives
                // principal-U.svg.
                this.PrincipalImage = new Image { ImageUrl = string.Format("/Resources/Images/Icons/principal-{0}.svg", privilege.PrincipalType_Code) };
                this.Role = privilege.Role_Name;
                // The scope text depends on which of the group, application and environment ids
                // are non-null.
                this.Scope = GetScopeText(privilege);
            }

            /// <summary>
            /// Builds scope text such as "Group: App (Env)", "App (Env)", "Group" or "Env"; a
            /// privilege with no group, application or environment is "System".
            /// </summary>
            private static string GetScopeText(Privileges_Extended privilege)
            {
                // Worked cases: a group with an environment but no application gives "Group
                // (Env)", and a group with an application but no environment gives "Group: App".
                bool specifiesAppGroup = privilege.ApplicationGroup_Id != null;
                bool specifiesApp = privilege.Application_Id != null;
                bool specifiesEnv = privilege.Environment_Id != null;

                // The early return keeps a privilege with none of the three ids from producing an
                // empty string.
                if (!specifiesAppGroup && !specifiesApp && !specifiesEnv)
                    return "System";

                StringBuilder sb = new StringBuilder();

                if (specifiesAppGroup)
                    sb.Append(privilege.ApplicationGroup_Name);

                if (specifiesApp)
                {
                    // The colon separator is only added between a group and an application, so an
                    // application on its own has no leading colon.
                    if (specifiesAppGroup)
                        sb.Append(": ");
                    sb.Append(privilege.Application_Name);
                }

                if (specifiesEnv)
                {
                    // Parentheses appear only when a group or application precedes the
                    // environment; an environment on its own is shown bare.
                    if (specifiesAppGroup || specifiesApp)
                        sb.Append(" (");
                    sb.Append(privilege.Environment_Name);
                    if (specifiesAppGroup || specifiesApp)
                        sb.Append(")");
                }

                return sb.ToString();
            }
        }
    }
}
