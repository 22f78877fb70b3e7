/*
 * Lists every stored container source in a table and lets admins manage them. Each source from the
 * database is paired with its username/password credentials. Each source becomes one row, with
 * modal links to edit or delete it by its ID. The table sits under tabs shared with the package
 * sources page. A create button opens the same edit page without an ID.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.PackageSources;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ContainerSources
{
    /// <summary>
    /// These attributes set the page's canonical URL and title, and require the general
    /// administration task before the page can be used.
    /// </summary>
    [CanonicalUrl("/administration/container-sources")]
    [PageTitle("Container Sources")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminGeneral)]
    internal sealed class ContainerSourcesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The URL takes no query arguments, so this page's tab link is always the same.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ContainerSourcesOverviewPage>();
        }

        /// <summary>
        /// The sources are turned into a list with ToList, so the credential lookups run once here.
        /// The list's Count also sets the empty-state row below.
        /// </summary>
        protected override void CreateChildControls()
        {
            // A credential that cannot be created becomes null instead of failing the whole list,
            // and then shows as anonymous.
            var sources = new DB.Context(false).ContainerSources_GetContainerSources()
                .Select(s => new
                {
                    Source = s,
                    Credentials = TryCreate<string, UsernamePasswordCredentials>(ResourceCredentials.Create<UsernamePasswordCredentials>, s.Credential_Name)
                })
                .ToList();

            // The fourth header column is blank and fixed at 130px to hold the edit and delete
            // links. With zero sources the query yields no rows, so only the last row shows,
            // spanning all four columns. With one or more sources that row is hidden.
            var table = new StyledTable(
                new StyledTableHeaderRow(
                    "Name",
                    "Registry URL",
                    "Credentials",
                    new StyledTableHeaderCell(" ") { Style = "width: 130px;" }
                ),
                from k in sources
                select new StyledTableRow(
                    k.Source.ContainerSource_Name,
                    k.Source.Registry_Url,
                    new LiteralHtml(k.Credentials?.GetDescription().ToHtml() ?? "(anonymous)"),
                    new ActionButtonContainer(
                        new ModalHyperLink(EditContainerSourcePage.BuildUrl(k.Source.ContainerSource_Id), "edit"),
                        " | ",
                        new ModalHyperLink(DeleteContainerSourcePage.BuildUrl(k.Source.ContainerSource_Id), "delete")
                    )
                ),
                new StyledTableRow(
                    new StyledTableCell("There are no container sources configured in the system.") { ColumnSpan = 4 }
                ) { Visible = sources.Count == 0 }
            );

            // The create button names the table in UpdateOnClose, so closing the create modal
            // refreshes the table and not the whole page.
            this.MainContent.Add(
                new SimpleAdministrationBanner(this.Title),
                new ContentContainer(
                    new SolidTabs(
                        new Tab("Package Sources", PackageSourcesOverviewPage.BuildUrl(), false),
                        new Tab("Container Sources", BuildUrl(), true)
                    ),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(EditContainerSourcePage.BuildUrl(), "Create Container Source")
                        {
                            UpdateOnClose = table
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Any exception from the factory yields default, which is null for reference types, so
        /// callers must handle a null result.
        /// </summary>
        private static TResult TryCreate<TArg, TResult>(Func<TArg, TResult> factory, TArg arg)
        {
            try
            {
                return factory(arg);
            }
            catch
            {
                return default;
            }
        }
    }
}
