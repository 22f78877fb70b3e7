/*
 * Lists an application's scripts as a table filtered by script type and capped by a row count,
 * both read from optional query-string arguments. The query result is wrapped in UnifiedScriptInfo
 * objects, which work out each row's permissions, editor link, delete URL and version display when
 * they are built. The same two select controls are both bound to a filter for the table and shown
 * in the page banner. Whether any row was rendered decides between the empty-table message with
 * the help box and the normal listing.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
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

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    [PageTitle("Scripts")]
    [ApplicationCanonicalUrl("/scripts/all")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Global_ManageScripts)]
    internal sealed class AllApplicationScriptsPage : ApplicationSimplePageBase
    {
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string Type { get; set; }

        public static string BuildUrl(int applicationId, string scriptType = null)
        {
            return BuildBaseUrl<AllApplicationScriptsPage>(applicationId, Arg("Type", scriptType));
        }

        protected override void CreateChildControls()
        {
            // The query is lazy, so the Take below stops enumeration once the limit is reached.
            // Rows of type Other are always excluded, and an empty Type means every remaining type
            // is kept.
            var source = new Context(false)
                .UnifiedScripts_GetScripts(this.ApplicationId, null)
                .Where(s => s.UnifiedScript_Type_Name != UnifiedScriptTypes.Other)
                .Where(s => string.IsNullOrEmpty(this.Type) || this.Type == s.UnifiedScript_Type_Name)
                .Select(s => new UnifiedScriptInfo(s));

            // "all" removes the limit. Any other value that yields null falls back to 50. For
            // example, Count "250" gives 250, while a missing Count gives 50.
            var count = this.Count == "all" ? int.MaxValue : AH.ParseInt(this.Count) ?? 50;

            var sources = source.Take(count);

            var tbl = new StyledTable(
                new StyledTableHeaderRow("Name", "Type", "Version", "Last Modified", " ")
            );

            // The sequence is lazy and has no cheap count, so the loop records whether it produced
            // a row. That flag drives both the empty-table message and the help box's visibility.
            var anyRows = false;

            foreach (var v in sources)
            {
                anyRows = true;
                // A user without the right to open the editor gets the plain name instead of a
                // link. The delete button is hidden unless CanManage is set, and it names the
                // table as the control to update when the delete dialog closes.
                tbl.Rows.Add(
                    new StyledTableRow(
                        v.OpenerLink ?? (ISimpleControl)new Span(v.Name),
                        v.TypeName,
                        v.VersionsControl,
                        WUtil.FormatFriendlyUserActionTime(v.LastModifiedBy, v.LastModifiedDate),
                        new ActionButtonContainer(new SmallDeleteButton() { Href = v.GetDeleteUrl(v.Id), Visible = v.CanManage, UpdateOnClose = tbl })
                    )
                );
            }

            if (!anyRows)
            {
                tbl.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no scripts for the " + this.ApplicationInfo.Application_Name + " application.") { ColumnSpan = 5 }
                    )
                );
            }

            // Each count option's label is also its value. "all" matches the special case handled
            // when Count is parsed.
            var filterCount = new Select(new[] { 50, 100, 250, 500, 1000 }.Select(n => new Option(n.ToString())), new Option("all", "all"));
            // The "any" option carries an empty value, which the Type filter treats as matching
            // every script type. Other is left out here just as it is left out of the query.
            var filterType = new Select(new Option("any", ""), DataDomain<UnifiedScriptTypes>.GetValues().Where(t => t != UnifiedScriptTypes.Other).Select(t => new Option(DataDomain<UnifiedScriptTypes>.GetName(t), t)));

            // The keys match the Count and Type query-string properties read at the top of the
            // method.
            this.HeadContent.Add(new SimpleFilter(tbl) { { "Count", filterCount }, { "Type", filterType } });

            // The create link in the table heading and the Create Script button at the bottom use
            // the same rule. Either plan design or script design rights for this application make
            // them visible.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title,
                    new BannerSection("Count:", filterCount),
                    new BannerSection("Script type:", filterType)
                ),
                new ContentContainer(
                    new InfoBox(
                        new P(
                            "Scripts in BuildMaster are used to define the operations or tasks that must occur in order to deploy an application. ",
                            "Scripts consist primarily of OtterScript deployment plans and modules, but also include PowerShell or Shell scripts that ",
                            "are callable from within an OtterScript plan."
                        )
                    )
                    {
                        BoxType = InfoBoxType.Help,
                        Visible = !anyRows
                    },
                    new TitledContainer(new TitledContainerHeading("Scripts",
                        new ActionButtonContainer(
                            new ModalHyperLink(Pages.Scripts.SelectScriptTypePage.BuildUrl(this.ApplicationId), "create")
                            {
                                Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_DesignPlans, applicationId: this.ApplicationId)
                                    || Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_DesignScripts, applicationId: this.ApplicationId)
                            }
                        )),
                        tbl
                    ),
                    new ActionButtonContainer(
                        new OpenModalButtonLink(Pages.Scripts.SelectScriptTypePage.BuildUrl(this.ApplicationId), "Create Script")
                        {
                            Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_DesignPlans, applicationId: this.ApplicationId)
                                    || Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_DesignScripts, applicationId: this.ApplicationId)
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Holds one table row. All permission-dependent values are computed once in the
        /// constructor, so rendering only reads properties. Types other than the four handled below
        /// leave every computed property at its default.
        /// </summary>
        private sealed class UnifiedScriptInfo
        {
            private readonly Scripts_Unified script;

            public UnifiedScriptInfo(Scripts_Unified s)
            {
                this.script = s;

                if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.Plan || s.UnifiedScript_Type_Name == UnifiedScriptTypes.Module)
                {
                    // Plan and module checks are scoped to both the application and the script's
                    // environment. Designing decides whether the row can be deleted, and managing
                    // decides whether the name opens the editor.
                    this.CanManage = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_DesignPlans, applicationId: s.Application_Id, groupId: s.Environment_Id);
                    if (Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_ManagePlans, applicationId: s.Application_Id, groupId: s.Environment_Id))
                    {
                        // The editor URL carries the item kind, either plan or module, depending
                        // on the script type.
                        this.OpenerLink = new PopupHyperlink(PlanEditorPage.BuildUrl(this.Id, s.UnifiedScript_Type_Name == UnifiedScriptTypes.Plan ? RaftItemType.Plan : RaftItemType.Module, this.Name), this.Name);
                    }
                    // Storing a delegate lets the row loop call v.GetDeleteUrl(v.Id) without
                    // knowing which delete page fits the script type.
                    this.GetDeleteUrl = Pages.Plans.DeletePlanPage.BuildUrl;
                    // Only plans and modules link to a version history. Shell-type scripts show a
                    // dash instead.
                    this.VersionsControl = new A(Plans.PlanVersionsPage.BuildUrl(s.UnifiedScript_Id), s.UnifiedScript_Version.ToString());
                }
                else if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.PowerShell || s.UnifiedScript_Type_Name == UnifiedScriptTypes.Shell)
                {

                    // PowerShell and shell checks are scoped only to the application, with no
                    // environment.
                    this.CanManage = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_DesignScripts, applicationId: s.Application_Id);
                    if (Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_ManageScripts, applicationId: s.Application_Id))
                    {
                        // The link text drops the last four characters of the name for PowerShell
                        // scripts and the last three for shell scripts. The full name is still
                        // passed elsewhere.
                        if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.PowerShell)
                            this.OpenerLink = new PopupHyperlink(ScriptAssets.EditPowerShellScriptPage.BuildUrl(this.Id), this.Name.Substring(0, this.Name.Length - 4));
                        else if (s.UnifiedScript_Type_Name == UnifiedScriptTypes.Shell)
                            this.OpenerLink = new PopupHyperlink(ScriptAssets.EditShellScriptPage.BuildUrl(this.Id), this.Name.Substring(0, this.Name.Length - 3));
                    }
                    this.GetDeleteUrl = ScriptAssets.DeleteScriptPage.BuildUrl;
                    this.VersionsControl = new Span("-");
                }
            }
            public int Id => this.script.UnifiedScript_Id;
            public string Name => this.script.UnifiedScript_Name;
            public string Type => this.script.UnifiedScript_Type_Name;
            public string TypeName => DataDomain<UnifiedScriptTypes>.GetName(this.Type);
            /// <summary>
            /// The stored date is tagged as UTC before it is handed to the friendly-time formatter.
            /// </summary>
            public DateTime LastModifiedDate => this.script.ModifiedOn_Date.SetKind(DateTimeKind.Utc);
            public string LastModifiedBy => this.script.ModifiedBy_User_Name;
            public bool CanManage { get; }
            public Func<int, string> GetDeleteUrl { get; }
            public ISimpleControl OpenerLink { get; }
            public ISimpleControl VersionsControl { get; }
        }
    }
}
