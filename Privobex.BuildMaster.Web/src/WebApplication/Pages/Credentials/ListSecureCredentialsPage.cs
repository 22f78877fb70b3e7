/*
 * Renders the secure credentials list, either within one application or across all applications
 * the user may view, with filters for application and credential type. CreateChildControls first
 * works out the effective application filter. It then reads every stored credential, tries to
 * deserialize its configuration, and drops rows the user may not view or that fail the filters.
 * Each remaining row is built from the credential and its per-row manage permission. Deletion runs
 * through the static DeleteSecureCredential AJAX handler, which the row's delete button calls with
 * the credential id.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using SecureCredentials = Privobex.Extensibility.Credentials.SecureCredentials;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;

[CanonicalUrl("/secure-credentials")]
[PageTitle("Secure Credentials")]
[AllowGlobalAccess]
internal sealed class ListSecureCredentialsPage : BuildMasterSimplePage, IApplicationHandler
{
    /// <summary>
    /// Only the Global tab flag is added as an explicit argument; the application id goes through
    /// the base URL builder.
    /// </summary>
    public static string BuildUrl(ApplicationId applicationId = default, bool? global = default) => BuildUrlBase<ListSecureCredentialsPage>(applicationId, Arg("Global", global));

    [IdQueryStringArgument(IsOptional = true)]
    public ApplicationId ApplicationIdFilter { get; set; }
    [QualifiedTypeQueryStringArgument(IsOptional = true)]
    public Type Type { get; set; }
    [QueryStringArgument(IsOptional = true)]
    public bool Global { get; set; }

    public ApplicationId ApplicationId { get; set; }

    protected override void CreateChildControls()
    {
        // Effective application filter: an explicit non-global ApplicationIdFilter wins. Otherwise
        // the page's own ApplicationId is used, or the global id when the Global tab is selected.
        var appFilterId = this.ApplicationIdFilter.IsGlobal ? (this.Global ? ApplicationId.Global : this.ApplicationId) : this.ApplicationIdFilter;

        var selApplicationIdFilter = new Select(new Option("any", ""));
        // The application dropdown is filled only when the page has no application context. It
        // lists just the applications where the user may view secure resources.
        if (this.ApplicationId.IsGlobal)
        {
            selApplicationIdFilter.Controls.AddRange(
                ApplicationCache.GetApplications()
                .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewSecureResources, applicationId: a.Application_Id))
                .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
            );
        }


        var selTypeFilter = new Select(
            new Option("any type", ""),
            ExtensionsManager.GetComponentsByBaseClass<SecureCredentials>().OrderBy(s => s.Name).Select(s => new Option(s.Name, s.ComponentTypeNameAndAssembly))
        );

        var st = new StyledTable(
            new StyledTableHeaderRow(
                "Name",
                "Type",
                "Description",
                "Function Usage",
                "Scope",
                ""
            )
        );

        // Deserialization failures are caught and kept as a message rather than thrown, so one
        // broken configuration still yields a row flagged as an error.
        foreach (var c in DB.Credentials_GetCredentials())
        {
            SecureCredentials obj = null;
            string error = null;

            try
            {
                obj = (SecureCredentials)Persistence.DeserializeFromPersistedObjectXml(c.Configuration_Xml);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            // Credentials bound to an application the user cannot view are skipped; global
            // credentials (null Application_Id) pass this check.
            if (c.Application_Id != null && !UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ViewSecureResources, applicationId: c.Application_Id))
                continue;

            // When a type filter is set, a credential that failed to deserialize (obj null) never
            // matches and is skipped.
            if (this.Type != null && this.Type != obj?.GetType())
                continue;

            // Inside an application context, only credentials whose application matches
            // appFilterId are kept. That id is the current application, or global on the Global
            // tab.
            if (!this.ApplicationId.IsGlobal && appFilterId != (ApplicationId)c.Application_Id)
                continue;

            // In the global context, a specific application chosen in the filter narrows the list
            // to that application. With "any", every visible credential stays.
            if (this.ApplicationId.IsGlobal && !appFilterId.IsGlobal && appFilterId != (ApplicationId)c.Application_Id)
                continue;

            // Manage permission is checked per credential, against its application and
            // environment. It decides both the edit link and the delete button visibility.
            var hasManageSecureResourcesPermission = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources, applicationId: c.Application_Id, environmentId: c.Environment_Id);

            var row = new StyledTableRow();

            // Global credentials get a prefix, e.g. "deploy-key" is shown as "global::deploy-key".
            string credName = c.Application_Id != null ? c.Credential_Name : "global::" + c.Credential_Name;
            // Name cell has three cases. An error block carries the exception message as its
            // tooltip. Legacy ResourceCredentials always link to the conversion page, whatever the
            // manage permission. Otherwise the name is an edit link when the user may manage it,
            // and plain text when not.
            if (error != null)
            {
                row.AddCell(
                    new InfoBlock(credName)
                    {
                        BlockType = InfoBlockType.Error,
                        Attributes =
                        {
                            { "title", error }
                        }
                    }
                );
            }
            else if (obj is ResourceCredentials)
            {
                row.AddCell(
                    new InfoBlock(
                        new ModalHyperLink(ConvertLegacyResourceCredentialPage.BuildUrl(c.Credential_Id), credName)
                        {
                            UpdateOnClose = st
                        }
                    )
                    {
                        BlockType = InfoBlockType.Success,
                        Solid = false,
                        Attributes =
                        {
                            { "title", "legacy resource credential" }
                        }
                    }
                );
            }
            else if (hasManageSecureResourcesPermission)
            {
                row.AddCell(new ModalHyperLink(EditSecureCredentialsPage.BuildUrl(c.Credential_Id), credName) { UpdateOnClose = st });
            }
            else
            {
                row.AddCell(credName);
            }

            // Type column shows the DisplayName attribute of the credential class, or "-" when
            // absent or not deserialized.
            row.AddCell(obj?.GetType().GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName ?? "-");

            var description = obj?.GetDescription();
            if (description != null)
                row.AddCell(new LiteralHtml(description.ToHtml()));
            else
                row.AddCell();

            row.AddCell(
                !c.AllowFunctionAccess_Indicator ?
                new InfoBlock("Prevented")
                {
                    BlockType = InfoBlockType.Warning,
                    Solid = false
                } :
                new InfoBlock("Allowed")
                {
                    BlockType = InfoBlockType.Success,
                    Solid = false
                }
            );

            // Scope cell: application credentials read "application" inside an application
            // context, or link to their application's overview in the global context. The
            // environment name, if any, is appended in parentheses.
            row.AddCell(
                c.Application_Id != null ?
                !this.ApplicationId.IsGlobal ? 
                    new I("application")
                :
                    new A(ApplicationOverviewPage.BuildUrl(c.Application_Id.Value), c.Application_Name)
                : new I("global")
                ,
                new I(
                    c.Environment_Id != null ?
                        " (" + c.Environment_Name + ")"
                        : ""
                )
            );

            // The delete button is always created but hidden without manage permission; it passes
            // the credential id to DeleteSecureCredential.
            row.AddCell(
                new ActionButtonContainer(
                    new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteSecureCredential, c.Credential_Id), "Are you sure you want to delete this secure credential\n\nThis may cause errors in scripts or other things that use this credential.")
                    {
                        UpdateOnClose = st,
                        Visible = hasManageSecureResourcesPermission
                    }
                )
            );

            st.Rows.Add(row);
        }

        // A count of one means only the header row was added, so no credential survived the
        // filters.
        if (st.Rows.Count == 1)
            st.Rows.Add(new StyledTableRow(new StyledTableCell("There are no secure credentials that match the specified criteria.") { ColumnSpan = 5 }));

        var filter = new SimpleFilter(st)
        {
            { "Type", selTypeFilter }
        };
        // The application dropdown joins the filter only when the effective filter is global,
        // matching when the banner shows it.
        if (appFilterId.IsGlobal)
            filter.Add("ApplicationIdFilter", selApplicationIdFilter);

        HeadContent.Add(filter);

        this.MainContent.Add(

            new BuildMasterBanner(this.ApplicationId, true, Title,
                new BannerSection("Application:", selApplicationIdFilter) { Visible = this.ApplicationId.IsGlobal },
                new BannerSection("Type:", selTypeFilter)
            ),

            new ContentContainer(
                new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Credentials, this.ApplicationId) { Visible = !this.ApplicationId.IsGlobal },
                InfoBox.Info("Secure credentials store information like username/passwords or tokens, and are used by ", new A(ListSecureResourcesPage.BuildUrl(this.ApplicationId), "Secure Resources"), " to provide access to secure resources. See our ", PrivobexDocsLink.SecureCredentials("Resource Credential Documentation"), " to learn more."),
                new SolidTabs(
                    new Tab("Application", BuildUrl(this.ApplicationId), !this.Global),
                    new Tab("Global (Shared)", BuildUrl(this.ApplicationId, true), this.Global)
                ) { Visible = !this.ApplicationId.IsGlobal },
                st,
                new ActionButtonContainer(new OpenModalButtonLink(SelectSecureCredentialsTypePage.BuildUrl(appFilterId), "Create Secure Credential") { UpdateOnClose = st })
                { Visible = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources, applicationId: appFilterId) }
            )
        );
    }

    /// <summary>
    /// Deletes by id with no permission check of its own here; only the row button's visibility
    /// gates it.
    /// </summary>
    [Privobex.Web.Handlers.AjaxMethod]
    private static void DeleteSecureCredential(int id) => DB.Credentials_DeleteCredential(id);
}
