/*
 * Renders a filterable table of secure resources and handles deleting them and creating the
 * "Templates" package source. In the global context the page lists resources from every scope and
 * offers an application filter and a Scope column; inside an application it shows only that
 * application's resources, or the global ones when the Global tab is chosen. Each stored resource
 * is deserialized from its XML configuration, skipped if the user may not see it or if it fails a
 * filter, and rendered with links that depend on the user's permissions. The filter selects serve
 * both the query-string filter and the banner.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources
{
    [CanonicalUrl("/secure-resources")]
    [PageTitle("Secure Resources")]
    [AllowGlobalAccess]
    internal sealed class ListSecureResourcesPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// Used by the Application and Global (Shared) tabs, which differ only in passing true for
        /// global.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId = default, bool? global = default) => BuildMasterSimplePage.BuildUrlBase<ListSecureResourcesPage>(applicationId, Arg("Global", global));

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationIdFilter { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string CredentialName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public bool Global { get; set; }

        /// <summary>
        /// Has no query-string attribute, unlike the filter properties; when IsGlobal the page
        /// works across all applications, otherwise it is confined to this application.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // Effective scope: an explicit ApplicationIdFilter wins; when it is global, the Global
            // tab picks ApplicationId.Global, else the page's own application. For example, inside
            // application 5 with Global=true the rows are limited to global resources.
            var appIdFilter = this.ApplicationIdFilter.IsGlobal ? this.Global ? ApplicationId.Global : this.ApplicationId : this.ApplicationIdFilter;

            // The empty value of "any" leaves ApplicationIdFilter unset. Applications are listed
            // only in the global context, and only those where the user may manage security.
            var appsList = new Select(new Option("any", ""));
            if (this.ApplicationId.IsGlobal)
                appsList.Controls.AddRange(
                    from a in ApplicationCache.GetApplications(false)
                    where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ManageSecurityForApplication, null, a.Application_Id)
                    select new Option(a.Application_Name, a.Application_Id.ToString())
                );

            // Option values are assembly-qualified type names, which the qualified-type argument
            // turns back into the Type filter.
            var typesList = new Select(
                new Option("any type", ""),
                from s in ExtensionsManager.GetComponentsByBaseClass<SecureResource>()
                orderby s.Name
                select new Option(s.Name, s.ComponentTypeNameAndAssembly)
            );

            var allowedCreds = Privobex.BuildMaster.Data.DB.Credentials_GetCredentials();

            // Inside an application only global credentials and that application's own are
            // offered; global ones get a "global::" prefix. The "(none)" value selects anonymous
            // resources.
            var credentialList = new Select(
                new Option("any", ""),
                new Option("none (anonymous)", "(none)"),
                from c in allowedCreds
                where this.ApplicationId.IsGlobal || !c.Application_Id.HasValue || (ApplicationId)c.Application_Id == this.ApplicationId
                select (c.Application_Name == null ? "global::" : "") + c.Credential_Name
                into s
                select new Option(s, s)
            );

            var table = new StyledTable(
                new StyledTableHeaderRow("Name", "Description", "Type", "Credential", "Scope", "")
            );

            // Index 4 is the Scope header, which is dropped because Scope cells are only added in
            // the global context.
            if (!this.ApplicationId.IsGlobal)
                table.Rows[0].Cells.RemoveAt(4);

            foreach (var data in Privobex.BuildMaster.Data.DB.SecureResources_GetSecureResources())
            {
                SecureResource res = null;
                string err = null;
                // A configuration that fails to deserialize does not abort the page; its message
                // is kept and the row is still shown, flagged as an error.
                try { res = (SecureResource)Persistence.DeserializeFromPersistedObjectXml(data.Configuration_Xml); }
                catch (Exception ex) { err = ex.Message; }

                // Global resources, with no application, are never skipped here; application
                // resources need security rights on that application.
                if (data.Application_Id.HasValue && !UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageSecurityForApplication, null, data.Application_Id))
                    continue;

                // A resource that failed to deserialize has no type, so any Type filter excludes
                // it.
                if (this.Type != null && this.Type != res?.GetType())
                    continue;
                // Inside an application, rows must match the effective scope: the application
                // itself, or global when the Global tab is chosen.
                if (!this.ApplicationId.IsGlobal && (ApplicationId)data.Application_Id != appIdFilter)
                    continue;
                // In the global context rows are only narrowed when a specific application was
                // chosen in the filter.
                if (this.ApplicationId.IsGlobal && !appIdFilter.IsGlobal && (ApplicationId)data.Application_Id != appIdFilter)
                    continue;
                // "(none)" is turned into null so it matches resources stored without a
                // credential.
                if (this.CredentialName != null && AH.NullIf(this.CredentialName, "(none)") != data.Credential_Name)
                    continue;

                // Edit rights are checked against the resource's own application, not the page's.
                bool canEdit = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources, null, data.Application_Id);
                var row = new StyledTableRow();
                var resName = data.Application_Id != null ? data.SecureResource_Name : "global::" + data.SecureResource_Name;
                // A broken resource is not linked even when editable; hovering shows the exception
                // message.
                if (err != null)
                {
                    var errorBlock = new InfoBlock(resName) { BlockType = InfoBlockType.Error };
                    errorBlock.Attributes.Add("title", err);
                    row.AddCell(errorBlock);
                }
                else if (canEdit)
                    row.AddCell(new ModalHyperLink(EditSecureResourcePage.BuildUrl(data.SecureResource_Id), resName) { UpdateOnClose = table });
                else
                    row.AddCell(resName);

                row.AddCell(data.SecureResource_Description ?? "");
                // Falls back to "-" when the resource failed to deserialize or its type has no
                // DisplayName.
                row.AddCell(res?.GetType()?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? "-");

                if (data.Credential_Name == null)
                {
                    row.AddCell(new I("anonymous"));
                }
                else
                {
                    // Only credentials resolvable in the resource's application context are
                    // searched, matched case-insensitively on the qualified name.
                    var cred = SDK.GetCredentials(new CredentialResolutionContext(data.Application_Id, null)).FirstOrDefault(c => data.Credential_Name.Equals(c.QualifiedName, StringComparison.OrdinalIgnoreCase));

                    if (cred == null)
                    {
                        // An unresolved credential is shown as an error that links to the
                        // resource's edit page.
                        var missingBlock = new InfoBlock(new ModalHyperLink(EditSecureResourcePage.BuildUrl(data.SecureResource_Id), data.Credential_Name)) { BlockType = InfoBlockType.Error, Solid = false };
                        missingBlock.Attributes.Add("title", "credential not found");
                        row.AddCell(missingBlock);
                    }
                    else
                        row.AddCell(new ModalHyperLink(Privobex.BuildMaster.Web.WebApplication.Pages.Credentials.EditSecureCredentialsPage.BuildUrl(cred.Id), data.Credential_Name));
                }

                // Global resources show an italic "global"; others link to their application's
                // overview page by name.
                if (this.ApplicationId.IsGlobal)
                    row.AddCell(data.Application_Id == null ? (object)new I("global") : new A(Applications.ApplicationOverviewPage.BuildUrl(data.Application_Id.Value), ApplicationCache.GetApplication((ApplicationId)data.Application_Id)?.Application_Name));

                // The delete button is always built but hidden without edit rights; after
                // confirmation it passes this row's id to DeleteSecureResource and refreshes the
                // table.
                row.AddCell(
                    new ActionButtonContainer(
                        new SmallDeleteActionButton(
                            ActionHandlerDirective.Create<int>(DeleteSecureResource, data.SecureResource_Id),
                            "Are you sure you want to delete this secure resource\n\nThis may cause errors in scripts or other things that use this resource"
                        )
                        { UpdateOnClose = table, Visible = canEdit }
                    )
                );

                table.Rows.Add(row);
            }

            // Only the header row remains, meaning every resource was filtered out or none exist.
            if (table.Rows.Count == 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no secure resources that match the specified criteria.") { ColumnSpan = 5 }));

            // The same select controls are also placed in the banner below, so the filter and the
            // visible dropdowns stay one set of controls.
            var filter = new SimpleFilter(table)
            {
                { "Type", typesList },
                { "CredentialName", credentialList },
            };
            if (this.ApplicationId.IsGlobal)
                filter.Add("ApplicationIdFilter", appsList);
            this.HeadContent.Add(filter);

            // The banner's Application section and the settings tabs are mutually exclusive: the
            // first appears only in the global context, the latter only inside an application.
            this.MainContent.Add(
                new BuildMasterBanner(
                    ApplicationId,
                    true,
                    this.Title,
                    new BannerSection("Application:", appsList) { Visible = this.ApplicationId.IsGlobal },
                    new BannerSection("Type:", typesList),
                    new BannerSection("Uses Credential:", credentialList)
                ),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.Resources, this.ApplicationId) { Visible = !this.ApplicationId.IsGlobal },
                    InfoBox.Info("Secure resources use ", new A(Pages.Credentials.ListSecureCredentialsPage.BuildUrl(this.ApplicationId, null), "secure credentials"), " to provide access to external resources such as source system systems, package feeds, and container registries, and other instances of Privobex products. See the ", PrivobexDocsLink.SecureResources("Resource Credential Documentation"), " to learn more."),
                    new SolidTabs(new Tab("Application", BuildUrl(this.ApplicationId), !this.Global), new Tab("Global (Shared)", BuildUrl(this.ApplicationId, true), this.Global)) { Visible = !this.ApplicationId.IsGlobal },
                    new InfoBox(InfoBoxType.Warning, "There is no package source named \"Templates\". You won't be able to create templatized applications from Privobex's freely available template library, or use own internal templates.", new ActionButtonContainer(new ActionButtonLink(ActionHandlerDirective.CreateAsync(CreateTemplatesSource), "Create \"Templates\" Package Source") { RefreshOnClose = true })) { Visible = appIdFilter.IsGlobal && !SDK.GetPackageSources().Any(s => "Templates".Equals(s.ResourceInfo?.Name, StringComparison.OrdinalIgnoreCase)) },
                    table,
                    new ActionButtonContainer(new OpenModalButtonLink(SelectSecureResourceTypePage.BuildUrl((int?)appIdFilter), "Create Secure Resource") { UpdateOnClose = table }) { Visible = UserContext.Current.CanPerformTask(BuildMasterSecuredTask.ManageSecureResources, null, (int?)this.ApplicationId) }
                )
            );
        }

        /// <summary>
        /// Invoked by the warning's button; the page reloads afterwards because the button sets
        /// RefreshOnClose.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static async Task CreateTemplatesSource()
        {
            await ProGetClient.EnsureTemplatesSourceAsync();
        }

        /// <summary>
        /// Receives the resource id bound into each row's delete button when the table was
        /// rendered.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static void DeleteSecureResource(int id) => Privobex.BuildMaster.Data.DB.SecureResources_DeleteSecureResource(id);
    }
}
