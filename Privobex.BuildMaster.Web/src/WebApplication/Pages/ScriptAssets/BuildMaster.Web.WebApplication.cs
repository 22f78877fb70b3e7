/*
 * Modal pages for creating, editing and deleting script assets, deleting text templates, and
 * managing an application's legacy issue tracker. Each page builds its controls in
 * CreateChildControls and does its work in a postback click handler, usually closing the modal
 * window when that work finishes. The delete and edit script pages share a pattern: a lazily
 * loaded script row serves both as the application scope for permission checks and as the data
 * behind the controls, so it is fetched at most once per page instance. The edit pages only
 * require view rights; the manage right is checked again to decide the title, read-only state,
 * Save visibility and, on postback, whether saving is allowed.
 */
using System;
using System.Linq;
using System.Text;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    /// <summary>
    /// Creates an empty shell script under a name the user enters, requiring ScriptAssets_Manage;
    /// the optional ApplicationId also implicitly satisfies IScopedByApplication, and a null value
    /// is passed straight through to the lookup and create calls.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrlAttribute("/scripts/create-shell")]
    [Privobex.Web.PageFree.ModalPageAttribute()]
    [Privobex.Web.PageFree.PageTitleAttribute("Create Shell Script")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage)]
    internal sealed class CreateShellScriptPage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.IScopedByApplication
    {
        public CreateShellScriptPage()
        {
        }

        /// <summary>
        /// Bound from the query string after construction; when absent it stays null and no
        /// application name lookup is done.
        /// </summary>
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional=true)]
        public int? ApplicationId { get; set; }

        /// <summary>
        /// Produces this page's URL with ApplicationId carried as a query-string argument, so that
        /// the property above is bound from it when the page loads.
        /// </summary>
        public static string BuildUrl(int? applicationId = null)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<CreateShellScriptPage>(Arg("ApplicationId", applicationId));
        }

        protected override void CreateChildControls()
        {
            // An application id that does not resolve to a row throws instead of creating a script
            // under it; a valid id replaces the attribute title, e.g. application "Portal" gives
            // "Create Portal Shell Script".
            if (this.ApplicationId.HasValue)
            {
                var applicationName = Privobex.BuildMaster.Data.DB.Applications_GetApplication(this.ApplicationId)?.Application_Name;
                if (applicationName == null)
                    throw new ArgumentException("Invalid application ID.");

                this.Title = "Create " + applicationName + " Shell Script";
            }

            // The pattern accepts letters, digits, hyphens, underscores and spaces with an
            // optional .sh suffix in any case: "deploy app" and "Deploy.SH" match, "a.b.sh" and
            // "setup.bash" do not. With MaxLength 195, appending ".sh" can yield at most 198
            // characters.
            var txtName = new Privobex.Web.Controls.ValidatingTextBox
            {
                MaxLength = 195,
                Required = true,
                ValidationExpression = "^[0-9a-zA-Z\\-_ ]+(\\.[sS][hH])?$"
            };
            // Server-side check that applies the same trim and suffix normalization as Save, so
            // the uniqueness lookup tests the exact name that would be stored: input "deploy" is
            // checked as "deploy.sh" within this page's ApplicationId.
            txtName.ServerValidate += (s, e) =>
            {
                var name = txtName.Text.Trim();
                // Input that is only whitespace trims to nothing and fails here, independent of
                // the Required setting.
                if (string.IsNullOrWhiteSpace(name))
                {
                    e.IsValid = false;
                    return;
                }

                // The case-insensitive suffix test keeps "build.SH" as it is rather than producing
                // "build.SH.sh"; the duplicate check then looks for "build.SH".
                if (!name.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                    name += ".sh";

                // Any existing script with the normalized name in the same application scope makes
                // the name invalid.
                if (Privobex.BuildMaster.Data.DB.ScriptAssets_GetScriptByName(name, this.ApplicationId) != null)
                    e.IsValid = false;
            };

            // Save handler; the normalization it repeats must stay identical to the validator's,
            // or the uniqueness check and the stored name would diverge.
            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink(
                "Save",
                () =>
                {
                    // Stops when any validator failed, including the regex and the uniqueness
                    // check above, so nothing is created for a rejected name.
                    if (!this.IsValid)
                        return;

                    var name = txtName.Text.Trim();
                    if (!name.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                        name += ".sh";

                    // The new script starts with zero-length content and null for the remaining
                    // arguments; the returned Value is read and discarded.
                    _ = Privobex.BuildMaster.Data.DB.ScriptAssets_CreateOrUpdateScript(name, this.ApplicationId, new byte[0], null, null, null).Value;

                    // The modal closes only after the create call has returned.
                    Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this);
                }
            );

            this.MainContent.Add(
                new Privobex.Web.Controls.SlimFormField("Name:", txtName),
                new Privobex.Web.Controls.Layout.ActionButtonContainer(btnSave, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    /// <summary>
    /// Confirms and deletes a text template stored as a raft item; its name and application scope
    /// both come from the item id in the query string, with no row lookup before rendering.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrlAttribute("/scripts/delete-text-template")]
    [Privobex.Web.PageFree.ModalPageAttribute()]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage)]
    internal sealed class DeleteTextTemplatePage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.IScopedByApplication
    {
        /// <summary>
        /// The attribute binds the query-string value as a raft item id of the TextTemplate item
        /// type.
        /// </summary>
        [Privobex.BuildMaster.Web.RaftItemIdQueryStringArgument(ItemType = Privobex.Extensibility.RaftRepositories.RaftItemType.TextTemplate)]
        public Privobex.BuildMaster.Rafts.RaftItemId TextTemplateId { get; set; }
        /// <summary>
        /// Scoping is taken from the template's raft item id, so permission checks apply to the
        /// template's own application.
        /// </summary>
        int? Privobex.BuildMaster.Web.Security.IScopedByApplication.ApplicationId => this.TextTemplateId.ApplicationId;

        public static string BuildUrl(Privobex.BuildMaster.Rafts.RaftItemId textTemplateId)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<DeleteTextTemplatePage>(Arg("TextTemplateId", textTemplateId));
        }

        protected override void CreateChildControls()
        {
            // The title and warning use ItemName straight from the id, so they render without
            // first confirming that the template exists.
            this.Title = "Delete " + this.TextTemplateId.ItemName + " Text Template";

            var btnDelete = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Delete Template",
                ClickAsync = async () =>
                {
                    // The delete is awaited before the modal closes, so the window only closes
                    // once the deletion has finished.
                    await Privobex.BuildMaster.Rafts.RaftItems.DeleteItemAsync(this.TextTemplateId);
                    Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this);
                }
            };

            this.MainContent.Add(
                Privobex.Web.Controls.InfoBox.Warning(
                    "Are you sure you want to delete the ",
                    new Privobex.Web.Controls.SimpleHtml.B(this.TextTemplateId.ItemName),
                    " text template? This cannot be undone."
                ),
                new Privobex.Web.Controls.Layout.ActionButtonContainer(btnDelete, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    /// <summary>
    /// Confirms and deletes a script asset identified by ScriptAssetId, requiring
    /// ScriptAssets_Manage within the script's own application.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrlAttribute("/scripts/delete")]
    [Privobex.Web.PageFree.ModalPageAttribute()]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage)]
    internal sealed class DeleteScriptPage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.IScopedByApplication
    {
        /// <summary>
        /// Deferred so the database lookup runs only after ScriptAssetId has been bound; the
        /// constructor runs before that property is set, so an eager load would query with the
        /// default 0.
        /// </summary>
        private readonly Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets> script;

        public DeleteScriptPage()
        {
            // Lazy keeps the result after the first read, so the scoping check and
            // CreateChildControls share one fetched row.
            this.script = new Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets>(() => Privobex.BuildMaster.Data.DB.ScriptAssets_GetScript(this.ScriptAssetId));
        }

        [Privobex.Web.HttpArgs.QueryStringArgument()]
        public int ScriptAssetId { get; set; }
        /// <summary>
        /// Yields null when no script matches the id, as well as when the script's own
        /// Application_Id is null.
        /// </summary>
        int? Privobex.BuildMaster.Web.Security.IScopedByApplication.ApplicationId => this.script.Value?.Application_Id;

        public static string BuildUrl(int scriptAssetId)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<DeleteScriptPage>(Arg("ScriptAssetId", scriptAssetId));
        }

        protected override void CreateChildControls()
        {
            // For an unknown id the page adds no controls and renders empty, while the edit pages
            // throw a 404 for the same case.
            if (this.script.Value == null)
                return;

            this.Title = "Delete " + this.script.Value.ScriptAsset_Name + " Script";

            var btnDelete = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Delete Script",
                ClickAsync = async () =>
                {
                    // Deletes by the query-string id, not by a field of the loaded row, then
                    // closes the modal once the awaited delete completes.
                    await new Privobex.BuildMaster.Data.DB.Context(false).ScriptAssets_DeleteScriptAsync(this.ScriptAssetId);
                    Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this);
                }
            };

            this.MainContent.Add(
                Privobex.Web.Controls.InfoBox.Warning(
                    "Are you sure you want to delete the ",
                    new Privobex.Web.Controls.SimpleHtml.B(this.script.Value.ScriptAsset_Name),
                    " script? This cannot be undone."
                ),
                new Privobex.Web.Controls.Layout.ActionButtonContainer(btnDelete, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    /// <summary>
    /// Shows a PowerShell script in a code editor; only view rights are needed to open it, and
    /// editing additionally needs ScriptAssets_Manage for the script's application.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrlAttribute("/scripts/edit-powershell")]
    [Privobex.Web.PageFree.ModalPageAttribute()]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_View)]
    internal sealed class EditPowerShellScriptPage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.IScopedByApplication
    {
        /// <summary>
        /// Loaded on first access for the same reason as in DeleteScriptPage: ScriptAssetId is not
        /// yet bound when the constructor runs.
        /// </summary>
        private readonly Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets> script;

        public EditPowerShellScriptPage()
        {
            this.script = new Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets>(() => Privobex.BuildMaster.Data.DB.ScriptAssets_GetScript(this.ScriptAssetId));
        }

        [Privobex.Web.HttpArgs.QueryStringArgument()]
        public int ScriptAssetId { get; set; }
        /// <summary>
        /// Uses the popup window layout for this page.
        /// </summary>
        protected override Privobex.Web.Controls.FauxMasterPage FauxMasterPage => Privobex.Web.Controls.FauxMasterPages.PopupWindowPage;
        /// <summary>
        /// Scopes permission checks to the loaded script's application, null when the id matches no
        /// script.
        /// </summary>
        int? Privobex.BuildMaster.Web.Security.IScopedByApplication.ApplicationId => this.script.Value?.Application_Id;

        public static string BuildUrl(int scriptAssetId)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<EditPowerShellScriptPage>(Arg("ScriptAssetId", scriptAssetId));
        }

        protected override void CreateChildControls()
        {
            // An unknown id becomes an HTTP 404 before any control reads the row.
            if (this.script.Value == null)
                throw new System.Web.HttpException(404, "Invalid script ID.");

            // The same manage check, evaluated for the script's application, appears three times:
            // here it chooses an "Edit" title, then it sets the editor's read-only state and the
            // Save button's visibility.
            if (Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null))
                this.Title = "Edit " + this.script.Value.ScriptAsset_Name + " PowerShell Script";
            else
                this.Title = this.script.Value.ScriptAsset_Name + " PowerShell Script";

            // Stored bytes are decoded as UTF-8 for display; users without manage rights get a
            // read-only editor.
            var txtScript = new Privobex.Web.Controls.SimpleCodeEditor
            {
                Mode = "powershell",
                Text = Privobex.PrivobexLib.UTF8Encoding.GetString(this.script.Value.Script_Text),
                ReadOnly = !Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null)
            };

            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    // Re-checks the manage right for the script's application when the click runs,
                    // on the server, independent of whether the button was shown.
                    Privobex.BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null);
                    // Passing the existing ScriptAssetId along with the loaded name and
                    // application makes this an update of that row; only the content comes from
                    // the user, re-encoded to UTF-8 bytes.
                    await new Privobex.BuildMaster.Data.DB.Context(false).ScriptAssets_CreateOrUpdateScriptAsync(
                        this.script.Value.ScriptAsset_Name,
                        this.script.Value.Application_Id,
                        Privobex.PrivobexLib.UTF8Encoding.GetBytes(txtScript.Text),
                        null,
                        null,
                        this.ScriptAssetId
                    );
                    Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this);
                },
                Visible = Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null)
            };

            this.MainContent.Add(
                new Privobex.Web.Controls.Layout.FlexPopupEditor(
                    txtScript,
                    new Privobex.Web.Controls.Layout.FlexActionButtonContainer(btnSave, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
                )
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets
{
    /// <summary>
    /// Same flow as the PowerShell editor, with the code editor set to shell mode; only view rights
    /// are needed to open it.
    /// </summary>
    [Privobex.Web.PageFree.CanonicalUrlAttribute("/scripts/edit-shell")]
    [Privobex.Web.PageFree.ModalPageAttribute()]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_View)]
    internal sealed class EditShellScriptPage : BuildMasterSimplePage, Privobex.BuildMaster.Web.Security.IScopedByApplication
    {
        /// <summary>
        /// Loaded lazily so the lookup uses the bound ScriptAssetId, not the default 0 present
        /// during construction.
        /// </summary>
        private readonly Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets> script;

        public EditShellScriptPage()
        {
            this.script = new Lazy<Privobex.BuildMaster.Data.Tables.ScriptAssets>(() => Privobex.BuildMaster.Data.DB.ScriptAssets_GetScript(this.ScriptAssetId));
        }

        [Privobex.Web.HttpArgs.QueryStringArgument()]
        public int ScriptAssetId { get; set; }
        /// <summary>
        /// Uses the popup window layout for this page.
        /// </summary>
        protected override Privobex.Web.Controls.FauxMasterPage FauxMasterPage => Privobex.Web.Controls.FauxMasterPages.PopupWindowPage;
        /// <summary>
        /// Scopes permission checks to the loaded script's application, null when no script
        /// matches.
        /// </summary>
        int? Privobex.BuildMaster.Web.Security.IScopedByApplication.ApplicationId => this.script.Value?.Application_Id;

        public static string BuildUrl(int scriptAssetId)
        {
            return Privobex.Web.HttpArgs.HttpArgumentProvider.BuildUrl<EditShellScriptPage>(Arg("ScriptAssetId", scriptAssetId));
        }

        protected override void CreateChildControls()
        {
            // An unknown id becomes an HTTP 404 before any control reads the row.
            if (this.script.Value == null)
                throw new System.Web.HttpException(404, "Invalid script ID.");

            // The manage check for the script's application picks the title here and, below, sets
            // the editor's read-only state and the Save button's visibility.
            if (Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null))
                this.Title = "Edit " + this.script.Value.ScriptAsset_Name + " Shell Script";
            else
                this.Title = this.script.Value.ScriptAsset_Name + " Shell Script";

            // Decodes the stored bytes as UTF-8; viewers without manage rights cannot edit the
            // text.
            var txtScript = new Privobex.Web.Controls.SimpleCodeEditor
            {
                Mode = "sh",
                Text = Privobex.PrivobexLib.UTF8Encoding.GetString(this.script.Value.Script_Text),
                ReadOnly = !Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null)
            };

            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Save",
                ClickAsync = async () =>
                {
                    // Server-side privilege check for the save itself, separate from the button's
                    // visibility.
                    Privobex.BuildMaster.Web.Security.WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null);
                    // Updates the existing script by id, keeping its stored name and application
                    // and replacing only the content with the UTF-8 bytes of the editor text.
                    await new Privobex.BuildMaster.Data.DB.Context(false).ScriptAssets_CreateOrUpdateScriptAsync(
                        this.script.Value.ScriptAsset_Name,
                        this.script.Value.Application_Id,
                        Privobex.PrivobexLib.UTF8Encoding.GetBytes(txtScript.Text),
                        null,
                        null,
                        this.ScriptAssetId
                    );
                    Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this);
                },
                Visible = Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ScriptAssets_Manage, null, this.script.Value.Application_Id, null, null)
            };

            this.MainContent.Add(
                new Privobex.Web.Controls.Layout.FlexPopupEditor(
                    txtScript,
                    new Privobex.Web.Controls.Layout.FlexActionButtonContainer(btnSave, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
                )
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues.Legacy
{
    /// <summary>
    /// Lets a user with Issues_Manage pick or clear the legacy issue tracking provider for the
    /// application that the base page resolves as ApplicationId and ApplicationRow.
    /// </summary>
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/issues/legacy")]
    [Privobex.Web.PageFree.ModalPageAttribute(MinimumWidth=640, MinimumHeight=300)]
    [Privobex.Web.PageFree.PageTitleAttribute("Edit Legacy Issue Tracker Provider")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.Issues_Manage)]
    internal sealed class EditLegacyIssueTrackingProviderPage : Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ApplicationPageBase
    {
        public EditLegacyIssueTrackingProviderPage()
        {
        }

        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<EditLegacyIssueTrackingProviderPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // The picker starts on the application's current provider; the empty option lets the
            // user clear it, leaving ProviderId null.
            var ddlIssueTrackers = new Privobex.BuildMaster.Web.Controls.ActionProviderPicker
            {
                ApplicationId = this.ApplicationId,
                ProviderTypeCode = Privobex.BuildMaster.Data.Domains.ProviderTypes.IssueTracking,
                ProviderId = this.ApplicationRow.IssueTracking_Provider_Id,
                AllowNameEntry = false,
                ShowEmptyOption = true
            };

            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink { InnerText = "Save Issue Tracker Settings" };
            btnSave.Click += (s, e) =>
            {
                // Compares the stored provider with the chosen one; ApplicationRow still holds the
                // values loaded before this save.
                bool providerChanged = this.ApplicationRow.IssueTracking_Provider_Id != ddlIssueTrackers.ProviderId;

                // Switching providers stores null filter configuration, while keeping the same
                // provider re-saves the existing filter: going from provider 3 to 5 drops the
                // filter, saving 3 again keeps it.
                Privobex.BuildMaster.Data.DB.Applications_SetIssueTracker(
                    this.ApplicationId,
                    ddlIssueTrackers.ProviderId,
                    null,
                    providerChanged ? null : this.ApplicationRow.IssueTracking_Filter_Configuration,
                    null
                );

                // Only a change to a non-empty provider goes on to the filter page; clearing the
                // provider or keeping the same one skips it.
                if (providerChanged && ddlIssueTrackers.ProviderId != null)
                {
                    // Returns after the redirect so the modal is not also closed for this request.
                    Privobex.Web.PageFree.IPrivobexPageExtensions.RedirectAndCompleteRequest(this, EditLegacyIssueTrackerFilterPage.BuildUrl(this.ApplicationId));
                    return;
                }

                // Reached when the provider was unchanged or cleared; the modal closes with the
                // second argument set to true.
                Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this, true);
            };

            Privobex.Web.Controls.CExtensions.Add(
                this.MainContent,
                new Privobex.Web.Controls.SlimFormField("Issue tracking provider:", ddlIssueTrackers),
                new Privobex.Web.Controls.Layout.ActionButtonContainer(btnSave, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Issues.Legacy
{
    /// <summary>
    /// Runs a synchronization of legacy issue tracker issues for one active release or for all
    /// releases, and shows the log if any error was reported.
    /// </summary>
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/issues/legacy-sync")]
    [Privobex.Documentation.Tag("issue-tracking")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.Issues_Manage)]
    [ApplicationNavigationCategory(Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Settings)]
    [Privobex.Web.PageFree.ModalPageAttribute(Height=400, Width=600)]
    [Privobex.Web.PageFree.PageTitleAttribute("Sync Legacy Issues")]
    internal sealed class SyncLegacyIssuesPage : Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ApplicationSimplePageBase
    {
        public SyncLegacyIssuesPage()
        {
        }

        /// <summary>
        /// Optional; when given it preselects that release in the picker.
        /// </summary>
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional=true)]
        public string ReleaseNumber { get; set; }

        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return BuildBaseUrl<SyncLegacyIssuesPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            // Lists only active releases and adds a "Sync all releases" choice alongside them.
            var ddlRelease = new Privobex.BuildMaster.Web.Controls.ReleasePicker
            {
                ApplicationId = this.ApplicationId,
                OnlyActiveReleases = true,
                SelectedReleaseNumber = this.ReleaseNumber,
                AllowAllReleases = true,
                AllReleasesText = "Sync all releases"
            };

            var chkDeleteManuallyAdded = new Privobex.Web.Controls.SimpleCheckBox { Text = "Delete issues created in BuildMaster for selected release(s)" };

            // Evaluated for this application; when false the delete option stays hidden and the
            // synchronizer never deletes, whatever the checkbox holds.
            bool canDelete = Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.Issues_Manage, null, this.ApplicationId, null, null);

            var errorBox = new Privobex.Web.Controls.InfoBox(Privobex.Web.Controls.InfoBoxType.Error) { Visible = false };

            var btnSync = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink { InnerText = "Sync Issues" };
            btnSync.Click += (s, e) =>
            {
                // Messages are split by level: errors go to errorBuffer, every other level to
                // rubbishBuffer.
                var rubbishBuffer = new StringBuilder();
                var errorBuffer = new StringBuilder();

                // Deleting issues created in BuildMaster needs both the permission and the
                // checkbox.
                var synchronizer = new Privobex.BuildMaster.IssueTracking.IssueTrackerIssueSynchronizer
                {
                    DeleteBuildMasterIssues = canDelete && chkDeleteManuallyAdded.Checked
                };
                synchronizer.MessageLogged += (s2, e2) =>
                {
                    if (e2.Level == Privobex.Diagnostics.MessageLevel.Error)
                        errorBuffer.AppendLine(e2.Message);
                    else
                        rubbishBuffer.AppendLine(e2.Message);
                };

                // The application row is loaded at click time and passed to the synchronizer with
                // the chosen release.
                var application = Privobex.BuildMaster.Data.DB.Applications_GetApplication(this.ApplicationId);
                synchronizer.SyncIssuesInApplication(application, Privobex.AH.NullIf(ddlRelease.SelectedValue, string.Empty));

                // Any logged error keeps the modal open and shows both logs, non-error messages
                // first; without errors the other messages are never shown.
                if (errorBuffer.Length > 0)
                {
                    // Cleared first so a repeated failing sync does not stack its output on top of
                    // earlier results.
                    errorBox.Controls.Clear();
                    Privobex.Web.Controls.CExtensions.Add(
                        errorBox.Controls,
                        new Privobex.Web.Controls.SimpleHtml.Pre(rubbishBuffer.ToString()),
                        new Privobex.Web.Controls.SimpleHtml.Pre(errorBuffer.ToString())
                    );
                    errorBox.Visible = true;
                    return;
                }

                // Closes the modal only after a sync that logged no errors.
                Privobex.Web.PageFree.IPrivobexPageExtensions.CloseModalWindow(this, true);
            };

            // The error box comes first and stays hidden until a sync reports an error; the sync
            // options field appears only when deleting is permitted.
            this.MainContent.Add(
                errorBox,
                new Privobex.Web.Controls.InfoBox(
                    Privobex.Web.Controls.InfoBoxType.Information,
                    new Privobex.Web.Controls.SimpleHtml.P("Syncing issue tracker issues may take a few minutes to complete.")
                ),
                new Privobex.Web.Controls.SlimFormField("Release number:", ddlRelease),
                new Privobex.Web.Controls.SlimFormField("Sync options:", new Privobex.Web.Controls.SimpleHtml.Div(chkDeleteManuallyAdded)) { Visible = canDelete },
                new Privobex.Web.Controls.Layout.ActionButtonContainer(btnSync, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
