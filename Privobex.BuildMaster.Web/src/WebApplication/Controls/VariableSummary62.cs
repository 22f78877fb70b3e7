/*
 * Builds the Variables box for one application by merging three sources into one table: variables
 * stored in the database, variables prompted by valid release templates, and value renderers.
 * CreateAsync first collects the prompted variables from the application's release-template raft
 * items, then loads database variables scoped to the application or its group. It fills the table
 * in three passes: database variables, then prompted variables with no matching database variable,
 * then renderers matched by neither. Each pass removes its matches from two shared hash sets, so a
 * renderer or prompted variable that a database variable covers is not listed again. Delete
 * buttons on rows call DeleteVariable through an AJAX directive, and it checks manage permissions
 * again before deleting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.ExecutionEngine;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Security;
using System.Threading.Tasks;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed partial class VariableSummary62 : Div
    {
        /// <summary>
        /// Initializes a new instance of the VariableSummary62 class.
        /// </summary>
        public static async Task<VariableSummary62> CreateAsync(ApplicationId applicationId, VariableValueRenderers renderers)
        {
            // Filled inside the using block below and read after the raft source is disposed.
            List<PromptedVariableInfo> promptedVariables;
            using (var allRafts = new RaftItemSource())
            {
                // Parses every release-template raft item and keeps only those whose load result
                // is Valid, pairing each raw item with its load result.
                var items = (await allRafts.GetItemsAsync(applicationId, RaftItemType.ReleaseTemplate).ConfigureAwait(false))
                    .Select(item => new { item, releaseTemplate = ReleaseTemplate.LoadFromRaftItem(item) })
                    .Where(a => a.releaseTemplate.Valid)
                    .Select(a => new { item = a, template = a.releaseTemplate.ReleaseTemplate });

                // Flattens deployment, then build, then release variables of each template into
                // one entry per template variable. A name prompted by two templates therefore
                // gives two entries. ToList runs the lazy template loading here, before the source
                // is disposed.
                promptedVariables = items
                    .SelectMany(
                        a => a.template.DeploymentVariables.Concat(a.template.BuildVariables).Concat(a.template.ReleaseVariables),
                        (a, v) => new PromptedVariableInfo(a.item.releaseTemplate, v)
                    )
                    .ToList();
            }

            var allContext = new SimpleBuildMasterContext(applicationId: applicationId);
            var appGroups = new ApplicationGroupChain(new DB.Context(false).ApplicationGroups_GetApplicationGroups());
            // Managers see the add and bulk-edit links and editable rows. The right is withheld
            // when infrastructure sync is enabled and the context has no application group,
            // application or deployable.
            bool isManager = Util.Variables.UserCanManage(allContext) && !(BuildMasterConfig.InfrastructureSync.Enabled && !allContext.ApplicationGroupId.HasValue && !allContext.ApplicationId.HasValue && !allContext.DeployableId.HasValue);
            // Keeps application-scoped variables whose application id matches. It also keeps
            // group-scoped variables when the context has a group and the variable's group equals
            // it or appGroups.IsDescendantOfGroup relates the two. Results are sorted by name.
            var vars = (await new DB.Context(false).Variables_GetVariablesAsync())
                .Select(v => new BuildMasterVariable(v))
                .Where(
                    v =>
                        (v.Scope.HasFlag(BuildMasterVariableScope.Application) && v.ApplicationId == applicationId) ||
                        (v.Scope.HasFlag(BuildMasterVariableScope.ApplicationGroup) && allContext.ApplicationGroupId != null && (allContext.ApplicationGroupId == v.ApplicationGroupId || appGroups.IsDescendantOfGroup(v.ApplicationGroupId.Value, allContext.ApplicationGroupId.Value)))
                )
                .OrderBy(v => v.Name.ToString())
                .ToList();

            var tblVariables = new StyledTable();
            var result = new VariableSummary62(tblVariables, allContext, isManager);

            // A null renderers argument gives an empty set, so the renderer pass adds nothing and
            // GetRenderResultAsync falls back to plain text.
            var allRenderers = renderers?.Renderers.ToHashSet() ?? new HashSet<VariableValueRenderer>();
            var unusedPromptedVariables = promptedVariables.ToHashSet();

            foreach (var variable in vars)
            {
                // Matching is by full name equality, so a renderer for a defined variable gets no
                // separate row.
                allRenderers.RemoveWhere(r => variable.Name.Equals(r.VariableName));
                unusedPromptedVariables.RemoveWhere(t => variable.Name.Equals(t.VariableName));

                //a variable defined on the variables page
                var renderResult = await GetRenderResultAsync(variable, allContext, renderers);
                // Each database variable's row is built by CreateRow; the value cell comes from
                // the renderer or from the plain-text fallback.
                tblVariables.Rows.Add(CreateRow(variable, result, isManager, renderResult.Control, renderResult.HelpText));
            }

            // Each remaining prompted variable gets a row that links to its info page and names
            // the prompting template. An unparseable name shows an error block holding the
            // prefixed text instead of a parsed name.
            foreach (var unusedPromptedVariable in unusedPromptedVariables)
            {
                // VariableName is null when the prefixed name failed to parse, so the check avoids
                // dereferencing it; here names are compared by their Name string.
                allRenderers.RemoveWhere(r => unusedPromptedVariable.VariableName != null && unusedPromptedVariable.VariableName.Name == r.VariableName.Name);

                //a variable prompted by a release template, but not defined on the variables page
                tblVariables.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink((object)unusedPromptedVariable.VariableName ?? InfoBlock.Error(unusedPromptedVariable.PrefixedVariableName))
                        {
                            Href = PromptedVariableInfoPage.BuildUrl(applicationId, unusedPromptedVariable.TemplateId, unusedPromptedVariable.PrefixedVariableName)
                        },
                        new I("prompted by ", new A(EditReleaseTemplatePage.BuildUrl(applicationId, unusedPromptedVariable.TemplateId), unusedPromptedVariable.TemplateName), " release template") { Class = "prompted" },
                        new StyledTableCell(" ")
                    )
                );
            }

            // Renderers left over after both passes get their own row, with a delete button that
            // links to the renderer delete page.
            foreach (var renderer in allRenderers)
            {
                //a variable, defined in code, which has been renderered but not used by any configured releases templates or variable metadata
                tblVariables.Rows.Add(
                    new StyledTableRow(
                        new ModalHyperLink(RendererVariableInfoPage.BuildUrl(renderer.Id), renderer.VariableName.ToString()),
                        new I("automatically added to builds or releases") { Class = "automatic" },
                        new ActionButtonContainer(new SmallDeleteButton { Href = DeleteVariableValueRendererPage.BuildUrl(renderer.Id) })
                    )
                );
            }

            // The placeholder appears only when all three sources are empty; the hint about the
            // add link is added only for managers.
            if (vars.Count == 0 && allRenderers.Count == 0 && unusedPromptedVariables.Count==0)
                tblVariables.Rows.Add(new StyledTableRow("There are no variables defined at the current scope. " + (isManager ? "Use the \"add\" link in the upper-right corner of this box to add one." : "")));

            return result;
        }

        /// <summary>
        /// The fixed, required ID and the UpdateOnClose = this settings on the links tie modal
        /// dialogs back to this control. The links are hidden unless showAddLinks is true.
        /// </summary>
        private VariableSummary62(StyledTable tblVariables, IBuildMasterContext context, bool showAddLinks)
        {
            this.ID = "variable-summary";
            this.IsIdRequired = true;
            this.Classes.Add("variable-summary-62");
            this.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        "Variables",
                        new Div(
                            new ModalHyperLink(EditJsonVariablesPage.BuildUrl(context), "bulk edit") { UpdateOnClose = this },
                            " | ",
                            new ModalHyperLink(CreateOrEditVariablePage.BuildUrl(context), "add") { UpdateOnClose = this }
                        ) { Visible = showAddLinks }
                    ),
                    tblVariables
                )
            );
        }

        /// <summary>
        /// With renderers present, the renderers decide the value control and help text.
        /// </summary>
        private static async ValueTask<VariableValueRenderers.Result> GetRenderResultAsync(BuildMasterVariable variable, IBuildMasterContext context, VariableValueRenderers renderers)
        {
            if (renderers != null)
                return await renderers.EvaluateAsync(context, variable);

            // Sensitive values are never shown, only "(hidden)"; otherwise the unprocessed value
            // goes through AH.CoalesceString with "(empty)" as the second argument. Help text is
            // null in this fallback.
            var text = variable.Sensitive ? "(hidden)" : AH.CoalesceString(variable.UnprocessedValue, "(empty)");
            return new VariableValueRenderers.Result(new Span(text), null);
        }

        private static StyledTableRow CreateRow(BuildMasterVariable variable, VariableSummary62 parent, bool canEdit, ISimpleControl value, string helpText)
        {
            // Rows are editable only for a user who can edit and a variable with one scope that is
            // not Server scope. For example, a Server-scoped variable shows a plain name and a
            // disabled delete icon even to a manager.
            var showActive = canEdit && !variable.HasMultipleScopes && variable.Scope != BuildMasterVariableScope.Server;
            return new StyledTableRow(
                new StyledTableCell(new Span(variable.Name) { Visible = !showActive }, new ModalHyperLink(CreateOrEditVariablePage.BuildUrl((int)variable.Id), variable.Name.ToString()) { Visible = showActive, UpdateOnClose = parent }),
                new StyledTableCell(value) { Class = "fixed-width" },
                new StyledTableCell(new ActionButtonContainer(
                    new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteVariable, variable.Id.Value), "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?") { Visible = showActive, UpdateOnClose = parent },
                    new Span { Class = "icon delete disabled", Attributes = { { "title", "This variable value cannot be edited or deleted because either your account does not have permission or it has multiple scopes. Visit the Variables page to delete it." } }, Visible = !showActive }
                ))
            );
        }

        /// <summary>
        /// Returns quietly when the id no longer exists. Otherwise it validates manage permissions
        /// for that variable before deleting, so the call needs a permitted user even when it is
        /// posted directly.
        /// </summary>
        [AjaxMethod, ForceManualTaskValidation]
        private static void DeleteVariable(int variableId)
        {
            var variable = DB.Variables_GetVariable(variableId);
            if (variable == null)
                return;

            Util.Variables.ValidateManagePermissions(variable);

            DB.Variables_DeleteVariable(variableId);
        }

        private sealed partial class PromptedVariableInfo
        {
            /// <summary>
            /// Load result of the template that prompts this variable; the template name and id for
            /// the row are read from it.
            /// </summary>
            private readonly ReleaseTemplateLoadResults template;
            public PromptedVariableInfo(ReleaseTemplateLoadResults template, TemplateVariable v)
            {
                this.template = template;
                // The stored name always carries a prefix; VariableName is null when parsing the
                // prefixed name fails.
                this.PrefixedVariableName = EnsurePrefix(v.Name);
                this.VariableName = RuntimeVariableName.TryParse(this.PrefixedVariableName);
            }

            public string PrefixedVariableName { get; }
            public RuntimeVariableName VariableName { get; }
            public string TemplateName => this.template.Name;
            public RaftItemId TemplateId => this.template.ReleaseTemplateId;

            private static string EnsurePrefix(string v)
            {
                if (!v.StartsWith("@") && !v.StartsWith("%") && !v.StartsWith("$"))
                    return "$" + v;
                return v;
            }
        }
    }
}
