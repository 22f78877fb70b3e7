/*
 * Shows a text diff between two plan versions, each picked by an application, plan and version.
 * All six choices live in optional query-string arguments. Each drop-down posts back on change and
 * redirects to a URL rebuilt from the current arguments with its own value replaced and the
 * choices that depend on it dropped. Plan and version lists come from Lazy fields that query the
 * database only when rendering first reads them, and plans the user may not view are filtered out.
 * Once both plans resolve and pass a privilege check, their bytes are decoded as UTF-8 and each
 * diff segment becomes a span classed "delete", "insert" or unclassed inside a pre element.
 */
using Privobex.BuildMaster.Data;
using System;
using System.Linq;
using System.Web;
using Privobex.Data;
using Privobex.BuildMaster.Files;
using static Privobex.BuildMaster.Util.Files;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using System.Collections.Generic;
using Tables = Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [PageTitle("Compare Plan Versions")]
    [CanonicalUrl("/plans/compare")]
    internal sealed class ComparePlanVersionsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// These lambdas read the query-string properties when Value is first read, not when the
        /// constructor runs, so they use whatever arguments are bound by then.
        /// </summary>
        private Lazy<IList<Tables.Applications_Extended>> getApplications;
        private Lazy<IList<Tables.Plans_Extended>> getSourcePlans;
        private Lazy<IList<Tables.Plans_Extended>> getTargetPlans;
        private Lazy<IEnumerable<Tables.PlanVersions>> getSourceVersions;
        private Lazy<IEnumerable<Tables.PlanVersions>> getTargetVersions;

        public ComparePlanVersionsPage()
        {
            this.getApplications = new Lazy<IList<Tables.Applications_Extended>>(
                () => DB.Applications_GetApplications(null, null)
            );

            // The third argument is the Y/N form of "no source application selected", so choosing
            // "(Global)" sends a Y. Plans failing CanViewPlan are dropped before the list is
            // built.
            this.getSourcePlans = new Lazy<IList<Privobex.BuildMaster.Data.Tables.Plans_Extended>>(
                () => new DB.Context(false).Plans_GetAllPlans(this.SourceApplicationId, null, (this.SourceApplicationId == null).ToYNIndicator())
                    .Where(CanViewPlan)
                    .ToList()
            );

            // SourcePlanId may be null here. Row order matters, since BuildVersionSelectListItem
            // labels the row at index 0 "Current Version".
            this.getSourceVersions = new Lazy<IEnumerable<Tables.PlanVersions>>(
                () => new DB.Context(false).Plans_GetPlanVersions(this.SourcePlanId, null)
            );

            this.getTargetPlans = new Lazy<IList<Privobex.BuildMaster.Data.Tables.Plans_Extended>>(
                () => new DB.Context(false).Plans_GetAllPlans(this.TargetApplicationId, null, (this.TargetApplicationId == null).ToYNIndicator())
                    .Where(CanViewPlan)
                    .ToList()
            );

            this.getTargetVersions = new Lazy<IEnumerable<Tables.PlanVersions>>(
                () => new DB.Context(false).Plans_GetPlanVersions(this.TargetPlanId, null)
            );
        }

        [QueryStringArgument(IsOptional = true)]
        public int? SourceApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? TargetApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? SourcePlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? TargetPlanId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? SourceVersionId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? TargetVersionId { get; set; }

        /// <summary>
        /// Puts the current plan on the target side and the previous version, or the plan itself
        /// when none is given, on the source side. Example: plan 7 at version 12 with
        /// previousVersion 9 gives source 7/9 and target 7/12. Without previousVersion both sides
        /// are the same version. Both sides use the current plan's application.
        /// </summary>
        public static string BuildUrl(Tables.Plans_Extended currentPlan, Tables.PlanVersions previousVersion = null) => BuildUrl(
            sourceApplicationId: currentPlan.Application_Id,
            sourcePlanId: previousVersion?.Plan_Id ?? currentPlan.Plan_Id,
            sourceVersionId: previousVersion?.PlanVersion_Id ?? currentPlan.PlanVersion_Id,
            targetApplicationId: currentPlan.Application_Id,
            targetPlanId: currentPlan.Plan_Id,
            targetVersionId: currentPlan.PlanVersion_Id
        );

        public static string BuildUrl(int? sourceApplicationId = null, int? sourcePlanId = null, int? sourceVersionId = null, int? targetApplicationId = null, int? targetPlanId = null, int? targetVersionId = null) => HttpArgumentProvider.BuildUrl<ComparePlanVersionsPage>(
            Arg(nameof(SourceApplicationId), sourceApplicationId),
            Arg(nameof(SourcePlanId), sourcePlanId),
            Arg(nameof(SourceVersionId), sourceVersionId),
            Arg(nameof(TargetApplicationId), targetApplicationId),
            Arg(nameof(TargetPlanId), targetPlanId),
            Arg(nameof(TargetVersionId), targetVersionId)
        );

        protected override void CreateChildControls()
        {
            // The plan type name becomes the option group, which WriteInnerHtml renders as an
            // optgroup. This helper builds the target list as well.
            SelectListItem BuildPlanSelectListItem(Tables.Plans_Extended p) => new SelectListItem(
                    p.Plan_Name,
                    p.Plan_Id.ToString(),
                    p.Plan_Id == this.SourcePlanId,
                    Domains.PlanTypes.GetName(p.PlanType_Code)
            );

            // Example label: "Current Version 42 (date)" for index 0, and just "41 (date)" for
            // later rows.
            SelectListItem BuildVersionSelectListItem(Tables.PlanVersions v, int index) => new SelectListItem(
                $"{(index == 0 ? "Current Version " : "")}{v.PlanVersion_Id} ({WUtil.FormatUtcDateTime(v.ModifiedOn_Date, DateTimeFormat.Long)})",
                v.PlanVersion_Id.ToString(),
                v.PlanVersion_Id == this.SourceVersionId
            );

            // Changing the source application drops the source plan and version, since they
            // belonged to the old application, while all target arguments are kept.
            var sourceApplicationList = new QueryStringSelectList(
                items: this.getApplications.Value.Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString())),
                selectedId: this.SourceApplicationId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: id, targetApplicationId: this.TargetApplicationId, targetPlanId: this.TargetPlanId, targetVersionId: this.TargetVersionId)
            );
            // The empty value matches a null SourceApplicationId, because a null int? turns into
            // "" in the list's constructor.
            sourceApplicationList.Items.Insert(0, new SelectListItem("(Global)", ""));

            var targetApplicationList = new QueryStringSelectList(
                items: this.getApplications.Value.Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString())),
                selectedId: this.TargetApplicationId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: SourceApplicationId, sourcePlanId: this.SourcePlanId, sourceVersionId: this.SourceVersionId, targetApplicationId: id)
            );
            targetApplicationList.Items.Insert(0, new SelectListItem("(Global)", ""));

            var sourcePlanList = new QueryStringSelectList(
                items: this.getSourcePlans.Value.Select(BuildPlanSelectListItem),
                selectedId: this.SourcePlanId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: SourceApplicationId, sourcePlanId: id, targetApplicationId: this.TargetApplicationId, targetPlanId: this.TargetPlanId, targetVersionId: this.TargetVersionId)
            );
            sourcePlanList.Items.Insert(0, new SelectListItem("Select...", ""));

            var targetPlanList = new QueryStringSelectList(
                items: this.getTargetPlans.Value.Select(BuildPlanSelectListItem),
                selectedId: this.TargetPlanId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: SourceApplicationId, sourcePlanId: SourcePlanId, sourceVersionId: SourceVersionId, targetApplicationId: TargetApplicationId, targetPlanId: id)
            );
            targetPlanList.Items.Insert(0, new SelectListItem("Select...", ""));

            // Version lists have no placeholder, so with no selected version the lists show only
            // what the query returns.
            var sourceVersionList = new QueryStringSelectList(
                items: getSourceVersions.Value.Select(BuildVersionSelectListItem),
                selectedId: this.SourceVersionId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: SourceApplicationId, sourcePlanId: SourcePlanId, sourceVersionId: id, targetApplicationId: TargetApplicationId, targetPlanId: TargetPlanId, targetVersionId: TargetVersionId)
            );

            var targetVersionList = new QueryStringSelectList(
                items: getTargetVersions.Value.Select(BuildVersionSelectListItem),
                selectedId: this.TargetVersionId,
                getRedirectUrl: (id) => BuildUrl(sourceApplicationId: SourceApplicationId, sourcePlanId: SourcePlanId, sourceVersionId: SourceVersionId, targetApplicationId: TargetApplicationId, targetPlanId: TargetPlanId, targetVersionId: id)
            );

            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new H1("Plan Version Comparison")
                    )
                ),
                new ContentContainer(
                    new TwoColumnContainer(
                        new Div(
                            new TitledContainer("Source Plan Version",
                                new StyledTable(
                                    new StyledTableRow("Application:", sourceApplicationList),
                                    new StyledTableRow("Plan:", sourcePlanList),
                                    new StyledTableRow("Version:", sourceVersionList)
                                )
                            )
                        ),
                        new Div(
                            new TitledContainer("Target Plan Version",
                                new StyledTable(
                                    new StyledTableRow("Application:", targetApplicationList),
                                    new StyledTableRow("Plan:", targetPlanList),
                                    new StyledTableRow("Version:", targetVersionList)
                                )
                            )
                        )
                    ),
                    new TitledContainer("Differences",
                        new Div(
                            this.GetDifferences()
                        )
                    )
                )
            );
        }

        /// <summary>
        /// Returns the info message until both plan ids resolve to a plan. The source privilege
        /// check runs before the target plan is even loaded.
        /// </summary>
        private ISimpleControl GetDifferences()
        {
            var container = new Pre
            {
                Class = "diffs"
            };

            var msg = InfoBox.Info(
                new P("Select 2 versions to compare plan contents.")
            );

            var sourcePlan = DB.Plans_GetPlan(this.SourcePlanId);
            if (sourcePlan == null)
                return msg;

            WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.ViewPlans, applicationId: sourcePlan.Application_Id, environmentId: sourcePlan.Environment_Id);

            var targetPlan = DB.Plans_GetPlan(this.TargetPlanId);
            if (targetPlan == null)
                return msg;

            WebUserContext.ValidatePrivileges(Privobex.Security.BuildMasterSecuredTask.ViewPlans, applicationId: targetPlan.Application_Id, environmentId: targetPlan.Environment_Id);

            // A null version id reads the plan's current bytes, and any other id loads that stored
            // version.
            var sourceText = GetPlanVersionText(sourcePlan, this.SourceVersionId);
            var targetText = GetPlanVersionText(targetPlan, this.TargetVersionId);

            // Segments are added in the order returned, so concatenating their text gives a merged
            // view in which deletions come from the source and insertions from the target.
            var differences = Diff.FindDifferences(sourceText, targetText);
            foreach (var difference in differences)
            {
                if (difference.DifferenceType == TextDifferenceType.Delete)
                    container.Controls.Add(new Span(difference.Text) { Class = "delete" });
                else if (difference.DifferenceType == TextDifferenceType.Insert)
                    container.Controls.Add(new Span(difference.Text) { Class = "insert" });
                else
                    container.Controls.Add(new Span(difference.Text));

            }

            return container;
        }

        /// <summary>
        /// Both branches decode the stored bytes as UTF-8.
        /// </summary>
        private static string GetPlanVersionText(Tables.Plans_Extended plan, int? versionId)
        {
            if (versionId == null)
            {
                return PrivobexLib.UTF8Encoding.GetString(plan.Plan_Bytes);
            }
            else
            {
                var bytes = DB.Plans_GetPlanVersion(plan.Plan_Id, versionId).Plan_Bytes;
                return PrivobexLib.UTF8Encoding.GetString(bytes);
            }
        }
        /// <summary>
        /// Passes the plan's application and environment to the permission check, so access can
        /// differ per plan.
        /// </summary>
        private static bool CanViewPlan(Tables.Plans_Extended p) => WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.ViewPlans, applicationId: p.Application_Id, environmentId: p.Environment_Id);
        /// <summary>
        /// Treats the query string as its state: a post only triggers a redirect when the posted
        /// selection differs from the id the page was loaded with.
        /// </summary>
        private sealed class QueryStringSelectList : Privobex.Web.Controls.SelectList, ISimplePostControl
        {
            private int? queryStringId;
            private Func<int?, string> getRedirectUrl;

            public QueryStringSelectList(IEnumerable<SelectListItem> items, int? selectedId, Func<int?, string> getRedirectUrl)
                : base(items)
            {
                this.queryStringId = selectedId;

                this.AutoPostBack = true;
                // A null id becomes "", matching the placeholder options whose value is empty.
                this.SelectedValue = selectedId.ToString();

                this.getRedirectUrl = getRedirectUrl;
            }

            /// <summary>
            /// All of these lists handle the same post, so once one has started a redirect the rest
            /// return, and at most one change applies per request.
            /// </summary>
            void ISimplePostControl.ProcessValidPost()
            {
                if (HttpContextThatWorksOnLinux.Current.Response.IsRequestBeingRedirected)
                    return;

                var id = AH.ParseInt(this.SelectedValue);
                if (id != this.queryStringId)
                {
                    var url = this.getRedirectUrl(id);
                    HttpContextThatWorksOnLinux.Current.Response.RedirectAndCompleteRequest(url);
                }
            }

            /// <summary>
            /// GroupBy keeps the order in which groups first appear. Items with a blank group are
            /// written without an optgroup wrapper.
            /// </summary>
            protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
            {
                foreach (var group in this.Items.GroupBy(i => i.OptionGroup))
                {
                    if (!string.IsNullOrWhiteSpace(group.Key))
                    {
                        writer.WriteStartTag("optgroup");
                        writer.WriteAttribute("label", group.Key);
                    }

                    foreach (var item in group)
                    {
                        RenderItem(item, writer, this.SelectedValue);
                    }

                    if (!string.IsNullOrWhiteSpace(group.Key))
                    {
                        writer.WriteEndTag();
                    }
                }

                writer.Write("<script type=\"text/javascript\">");
                // Attaches select2 to the element by its client id, and when AutoPostBack is set,
                // each change evaluates the submit call.
                writer.Write("$('#" + this.ClientID + "').select2()");
                if (this.AutoPostBack)
                {
                    string postBackStr = "AhValidation.Submit(this,null);";
                    // The true argument wraps the encoded text in quotes, so eval receives a
                    // string literal holding the call.
                    postBackStr = HttpUtility.JavaScriptStringEncode(postBackStr, true);
                    writer.Write(".on('change', function(){eval(" + postBackStr + ")})");
                }
                writer.Write(";");
                writer.Write("</script>");
            }

            private static void RenderItem(SelectListItem item, SlimHtmlTextWriter writer, string selectedValue)
            {
                writer.WriteStartTag("option");
                writer.WriteAttribute("value", item.Value);
                // The item.Selected flag is used only when selectedValue is null; otherwise the
                // selection is decided by matching the value text.
                if (selectedValue == item.Value || (selectedValue == null && item.Selected))
                {
                    writer.WriteAttribute("selected", "selected");
                }

                foreach (var k in item.Attributes.AllKeys)
                {
                    writer.WriteAttribute(k, item.Attributes[k]);
                }

                // Option text is written encoded, while attribute values are passed straight to
                // WriteAttribute.
                writer.WriteEncodedText(item.Text);
                writer.WriteEndTag();
            }
        }
    }
}
