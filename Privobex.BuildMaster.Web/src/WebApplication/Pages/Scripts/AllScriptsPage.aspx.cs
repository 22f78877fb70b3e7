/*
 * Lists scripts of every kind in one table, filtered by the ApplicationId, Count and Type query
 * arguments and by the current user's permissions. CreateChildControls queries the unified script
 * rows, drops those the user may not view, wraps the rest in UnifiedScriptInfo, and takes at most
 * the requested number into a six-column table. UnifiedScriptInfo decides, per script type, which
 * permission governs deleting, whether the name becomes an editor link, which delete page to use
 * and how the version is shown. Three dropdowns, bound through SimpleFilter to the same query
 * argument names, let the user change scope, count and type.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Data;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Scripts
{
    [PageTitle("Scripts")]
    [CanonicalUrl("/scripts/all")]
    internal sealed class AllScriptsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Kept as a string because it may be empty (system scripts only), a numeric application
        /// id, or "any".
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<AllScriptsPage>();
        protected override void CreateChildControls()
        {
            // When ApplicationId is empty, only rows without an application are kept; any
            // non-empty value, including "any", leaves the scope to what the database call
            // returned. Each row is also checked for ScriptsView at its own application, and the
            // Other type is excluded.
            var data =
                from s in new DB.Context().UnifiedScripts_GetScripts(AH.ParseInt(this.ApplicationId))
                where !String.IsNullOrEmpty(this.ApplicationId) || s.Application_Id == null
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsView, applicationId: s.Application_Id)
                where s.UnifiedScript_Type_Name != UnifiedScriptTypes.Other
                where String.IsNullOrEmpty(this.Type) || (this.Type == s.UnifiedScript_Type_Name)
                select new UnifiedScriptInfo(s);

            int maxRecords;
            // Example: Count=all gives int.MaxValue, Count=250 gives 250, and a value that parses
            // to null falls back to 50.
            if (this.Count == "all")
                maxRecords = int.MaxValue;
            else
                maxRecords = AH.ParseInt(this.Count) ?? 50;

            // Take comes after the permission and type filters, so the limit counts visible rows;
            // the query is deferred and only runs in the loop below.
            var filteredResults = data.Take(maxRecords);

            // table
            var table = new StyledTable(
                new StyledTableHeaderRow("Scope", "Name", "Type", "Version", "Last Modified", " ")
            );
            // Set inside the loop because the deferred query gives no count up front; it drives
            // both the empty-table message and the InfoBox.
            var hasData = false;
            
            foreach (var item in filteredResults)
            {
                hasData = true;
                // A name without an opener link falls back to plain text. The delete button is
                // hidden when CanManage is false and is pointed at the table through
                // UpdateOnClose.
                table.Rows.Add(
                    new StyledTableRow(
                        item.ScopeControl,
                        item.OpenerLink ?? new Span(item.Name),
                        item.TypeName,
                        item.VersionsControl,
                        WUtil.FormatFriendlyUserActionTime(item.LastModifiedBy, item.LastModifiedDate),
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                Href = item.GetDeleteUrl(item.Id),
                                Visible = item.CanManage,
                                UpdateOnClose = table
                            }
                        )
                    )
                );
            }

            // A single cell spanning all six header columns replaces the empty body.
            if (!hasData)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no scripts in the system.") { ColumnSpan = 6 }
                    )
                );
            }

            // --- filtering

            // ApplicationId
            var ddApplicationId = new Select(
                new Option("system", ""),
                from a in new DB.Context().Applications_GetApplications(null)
                where WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsView, applicationId: a.Application_Id)
                select new Option(a.Application_Name, a.Application_Id.ToString()),
                new Option("any", "any")
            );

            // Take
            var ddTake = new Select(
                from n in new[] { 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            // Type
            var ddType = new Select(
                new Option("any", ""),
                from t in DataDomain<UnifiedScriptTypes>.GetValues()
                where t != UnifiedScriptTypes.Other
                select new Option(DataDomain<UnifiedScriptTypes>.GetName(t), t)
            );

            // filter maxtrix
            var filterMatrix =
                new SimpleFilter(table)
                    .Add("ApplicationId", ddApplicationId)
                    .Add("Count", ddTake)
                    .Add("Type", ddType);

            // SimpleFilter ties each dropdown to the query argument of the same name, so the keys
            // ApplicationId, Count and Type must match the page properties. Scope values are ""
            // for system, an application id, or "any"; count values are a number or "all"; type
            // values are "" or a script type. Below, the InfoBox shows only when the table is
            // empty, and both create links appear when the user may create either script assets or
            // plans.
            this.HeadContent.Add(filterMatrix);

            // --- assemble

            this.MainContent.Add(
                new Banner(
                    this.Title,
                    new BannerSection("Scope:", ddApplicationId),
                    new BannerSection("Count:", ddTake),
                    new BannerSection("Script type:", ddType)
                ),
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.AllScripts),
                    new InfoBox(
                        new P("Scripts in BuildMaster are used to define the operations or tasks that must occur in order to deploy an application. ",
                              "Scripts consist primarily of OtterScript deployment plans and modules, but also include PowerShell or Shell scripts that ",
                              "are callable from within an OtterScript plan.")
                    ) { BoxType = InfoBoxType.Information, Visible = !hasData },
                    new TitledContainer(
                        new TitledContainerHeading(
                            "Scripts",
                            new ActionButtonContainer(                                 
                                new ModalHyperLink(SelectScriptTypePage.BuildUrl(), "create")
                                {
                                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssetsCreate) || WebUserContext.CanPerformTask(BuildMasterSecuredTask.PlansCreate)
                                }
                            )
                        ),
                        table
                    ),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectScriptTypePage.BuildUrl(), "Create Script")
                        {
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssetsCreate) || WebUserContext.CanPerformTask(BuildMasterSecuredTask.PlansCreate)
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Wraps one unified script row and precomputes the controls and permissions its table row
        /// needs. For types other than plan, module, PowerShell and shell, OpenerLink, GetDeleteUrl
        /// and VersionsControl stay unset and CanManage stays false.
        /// </summary>
        private sealed class UnifiedScriptInfo
        {
            private readonly Scripts_Unified script;

            public UnifiedScriptInfo(Scripts_Unified s)
            {
                // Assigned first because Id, Name and Type, used below to build the editor links,
                // read from this field.
                this.script = s;

                if (s.Application_Id != null)
                {
                    // scope control
                    this.ScopeControl = new A(ApplicationOverviewPage.BuildUrl(s.Application_Id.Value), s.Application_Name);
                }
                else
                {
                    // Rows without an application get a fixed "System" label; rows with one get a
                    // control pointing at the application's overview page.
                    this.ScopeControl = new I("System");
                }

                // Plans and modules use plan permissions checked at both application and
                // environment. PlansCreate decides CanManage, while PlansEdit alone decides
                // whether the name opens the editor.
                if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.Plan || s.UnifiedScript_Type_Name == UnifiedScriptTypes.Module)
                {
                    // check plan permission
                    this.CanManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.PlansCreate, applicationId: s.Application_Id, environmentId: s.Environment_Id);

                    // opener link
                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.PlansEdit, applicationId: s.Application_Id, environmentId: s.Environment_Id))
                    {
                        // The editor needs a raft item type, chosen from Type: Plan maps to
                        // RaftItemType.Plan and Module to RaftItemType.Module.
                        this.OpenerLink = new PopupHyperlink(
                            PlanEditorPage.BuildUrl(
                                this.Id, 
                                (this.Type == UnifiedScriptTypes.Plan) ? RaftItemType.Plan : RaftItemType.Module, 
                                this.Name
                            ),
                            this.Name
                        );
                    }

                    // delete url
                    this.GetDeleteUrl = DeletePlanPage.BuildUrl;

                    // versions control
                    this.VersionsControl = new A(PlanVersionsPage.BuildUrl(s.UnifiedScript_Id), s.UnifiedScript_Version.ToString());
                }
                else if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.PowerShell || s.UnifiedScript_Type_Name == UnifiedScriptTypes.Shell)
                {
                    // check script asset permission
                    this.CanManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssetsCreate, applicationId: s.Application_Id);

                    // Script assets are checked at application level only; without
                    // ScriptAssetsEdit the name stays plain text.
                    if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssetsEdit, applicationId: s.Application_Id))
                    {
                        // opener link
                        if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.PowerShell)
                        {
                            // Drops the last four characters for display, e.g. "deploy.ps1" shows
                            // as "deploy".
                            this.OpenerLink = new PopupHyperlink(EditPowerShellScriptPage.BuildUrl(this.Id), this.Name.Substring(0, this.Name.Length - 4));
                        }
                        else if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.Shell)
                        {
                            // Drops the last three characters, e.g. a name "run.sh" would show as
                            // "run".
                            this.OpenerLink = new PopupHyperlink(EditShellScriptPage.BuildUrl(this.Id), this.Name.Substring(0, this.Name.Length - 3));
                        }
                    }

                    // delete url
                    this.GetDeleteUrl = DeleteScriptPage.BuildUrl;

                    // versions control
                    this.VersionsControl = new Span("-");
                }
            }

            public int Id => this.script.UnifiedScript_Id;
            public string Name => this.script.UnifiedScript_Name;
            public string Type => this.script.UnifiedScript_Type_Name;
            public string TypeName => DataDomain<UnifiedScriptTypes>.GetName(this.Type);
            public int? Version => this.script.UnifiedScript_Version;
            /// <summary>
            /// The stored modification date is marked as UTC before it is formatted for the user.
            /// </summary>
            public DateTime LastModifiedDate => this.script.ModifiedOn_Date.SetKind(DateTimeKind.Utc);
            public string LastModifiedBy => this.script.ModifiedBy_User_Name;

            public bool CanManage { get; }
            /// <summary>
            /// Holds the BuildUrl method of the delete page for this script's type; the table calls
            /// it with the script id.
            /// </summary>
            public Func<int, string> GetDeleteUrl { get; }

            // controls
            public ISimpleControl ScopeControl { get; }
            /// <summary>
            /// Null when the user may not edit the script; the table then renders the bare name.
            /// </summary>
            public ISimpleControl OpenerLink { get; }
            public ISimpleControl VersionsControl { get; }
        }
    }
}
