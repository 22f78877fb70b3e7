/*
 * A modal page that adds a target to, or replaces a target in, a named stage of the working
 * pipeline. The pipeline id and stage name come from the query string, along with an optional
 * target index. CreateChildControls fills the inputs from the existing target when Index is given.
 * The Save postback then builds a fresh PipelineStageTarget, stores it at that index or appends
 * it, moves it to the chosen sequence position if one was picked, and saves the working pipeline
 * before closing. An inline jQuery script shows the server and role inputs only for the server
 * contexts that use them.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [ModalPage(MinimumWidth = 650, MinimumHeight = 450)]
    [CanonicalUrl("/pipelines/add-target")]
    [PageTitle("Create Pipeline Stage Target")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ModifyPipelines)]
    internal sealed class EditTargetPage : PipelineEditorPage
    {
        /// <summary>
        /// Leaving out index gives a URL for adding a new target, while passing one gives a URL for
        /// editing the target at that position in the stage.
        /// </summary>
        public static string BuildUrl(Privobex.BuildMaster.Rafts.RaftItemId pipelineId, string stageName, int? index = null)
        {
            return HttpArgumentProvider.BuildUrl<EditTargetPage>(SimplePageBase.Arg("PipelineId", pipelineId), SimplePageBase.Arg("Stage", stageName), SimplePageBase.Arg("Index", index));
        }

        [QueryStringArgument]
        public string Stage { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? Index { get; set; }

        protected override void CreateChildControls()
        {
            // With no working pipeline, or no stage matching Stage, there is nothing to edit, so
            // the modal closes instead of rendering a form.
            if (this.WorkingPipeline == null)
            {
                this.CloseModalWindow();
                return;
            }

            var stage = this.WorkingPipeline.Stages.TryGetStage(this.Stage);
            if (stage == null)
            {
                this.CloseModalWindow();
                return;
            }
            // A non-null Index picks the existing target whose values fill the form, and a null
            // Index means a new target is being added with empty fields.
            var target = this.Index != null ? stage.Targets[(int)this.Index] : null;

            var txtPlan = new SimpleInput
            {
                Required = true,
                Value = target?.ScriptId,
                GetAutoCompleteValuesWithContext = async (string val, HttpContext ctx) =>
                {
                    // Autocomplete offers the plans available in the pipeline's application
                    // context, shown as app-relative ids. A value starting with "Global::" has
                    // that prefix stripped when it is saved as PlanName.
                    var appId = this.PipelineId.ApplicationId;

                    // The source is disposed as soon as the list of ids has been built.
                    using (var source = new RaftItemSource())
                    {
                        var items = await source.GetAllItemsForContextAsync(appId, RaftItemType.Plan);
                        return items.Select(i => i.RaftItemId.ToAppRelativeId(appId)).ToList();
                    }
                }
            };

            // Each option's value is a DefaultTargetServerContext member name. The save handler's
            // Enum.Parse and the client script both compare against these same names.
            var ddlServerTargets = new SelectList(
                new SelectListItem("No default server context", DefaultTargetServerContext.None.ToString()),
                new SelectListItem("All servers in target environment", DefaultTargetServerContext.AllInEnvironment.ToString()),
                new SelectListItem("Specific servers...", DefaultTargetServerContext.Specific.ToString()),
                new SelectListItem("Specific server roles...", DefaultTargetServerContext.RolesAndEnvironment.ToString()),
                new SelectListItem("Server Pool", DefaultTargetServerContext.RoleAsPool.ToString())
             )
            {
                ID = "ddlServerTargets",
                SelectedValue = target?.DefaultServerContext.ToString()
            };

            var txtEnvironment = new SimpleInput
            {
                Value = target?.EnvironmentName,
                AutoCompleteValues = DB.Environments_GetEnvironments().Select(e => e.Environment_Name),
                DefaultText = "None"
            };

            // One item per existing target, valued by its index, with the item equal to Index
            // preselected. For example, with two targets and Index 1, items "0 - …" and "1 - …"
            // are listed and 1 is selected.
            var ddlSequence = new SelectList(
                stage.Targets.Select((t, i) => new SelectListItem($"{i} - {t.EnvironmentName} ({t.ScriptId})", i.ToString(), i == this.Index))
            );
            if (target == null)
            {
                // New targets get an extra preselected item with an empty value. The save handler
                // resequences only when AH.ParseInt returns a non-null result for the selected
                // value.
                ddlSequence.Items.Add(new SelectListItem("Final target", "", true));
            }

            // AllowTagCreation accepts server names that are not in the list loaded from the
            // database.
            var txtServers = new TagTextBox(
                DB.Servers_GetServers(false).Select(s => s.Server_Name),
                target?.ServerNames
            )
            {
                AllowTagCreation = true
            };

            var txtServerRoles = new TagTextBox(
                DB.ServerRoles_GetServerRoles().Select(r => r.ServerRole_Name),
                target?.ServerRoleNames
            )
            {
                AllowTagCreation = true
            };

            // The save handler always builds a new target object instead of changing the loaded
            // one in place.
            var btnSave = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink(
                "Save",
                () =>
                {
                    var defaultServerContext = (DefaultTargetServerContext)Enum.Parse(typeof(DefaultTargetServerContext), ddlServerTargets.SelectedValue);
                    // Server names are kept only for Specific, and role names only for the two
                    // role-based contexts. Otherwise they are stored as null, so values typed into
                    // hidden inputs are discarded.
                    var newTarget = new PipelineStageTarget
                    {
                        PlanName = txtPlan.Value.StartsWith("Global::") ? txtPlan.Value.Substring("Global::".Length) : txtPlan.Value,
                        EnvironmentName = txtEnvironment.Value,
                        ServerNames = defaultServerContext == DefaultTargetServerContext.Specific ? txtServers.SelectedTags.ToList() : null,
                        ServerRoleNames = (defaultServerContext == DefaultTargetServerContext.RolesAndEnvironment || defaultServerContext == DefaultTargetServerContext.RoleAsPool) ? txtServerRoles.SelectedTags.ToList() : null,
                        DefaultServerContext = defaultServerContext
                    };

                    // Editing replaces the target at its current position, and adding appends it
                    // to the end of Targets.
                    if (this.Index != null)
                        stage.Targets[(int)this.Index] = newTarget;
                    else
                        stage.Targets.Add(newTarget);

                    // Resequencing runs after the insert, so newTarget is already in stage.Targets
                    // when it is moved to the chosen index.
                    int? newIndex = AH.ParseInt(ddlSequence.SelectedValue);
                    if (newIndex != null)
                        this.WorkingPipeline.ResequenceTarget(stage, newTarget, (int)newIndex);

                    this.SaveWorkingPipelineAndClose();
                }
            );

            // The sequence field is shown only when the stage already has targets and runs them
            // sequentially.
            this.MainContent.Add(
                new SlimFormField("OtterScript Plan:", txtPlan),
                new SlimFormField("Environment:", txtEnvironment),
                new SlimFormField("Stage sequence:", ddlSequence)
                {
                    HelpText = "Changing this value will affect the order in which the targets are deployed.",
                    Visible = stage.Targets.Count > 0 && stage.TargetExecutionMode == TargetExecutionMode.Sequential
                },
                new SlimFormField("Servers:",
                    new Div(ddlServerTargets),
                    new Div(txtServers) { ID = "servers-container" }
                ),
                new Div(
                    new SlimFormField("Server roles:", txtServerRoles)
                    ) { ID = "roles-container" },
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // The doubled braces are escapes in the interpolated string. The trailing
                    // .change() runs the handler at once, so the initial visibility matches the
                    // preselected server context.
                    w.Write($@"$('#{ddlServerTargets.ID}').change(function() {{
    var c = $('#servers-container');
    var r = $('#roles-container');
    if($(this).val() == '{DefaultTargetServerContext.Specific}')
        c.show();
    else
        c.hide();

    if($(this).val() == '{DefaultTargetServerContext.RolesAndEnvironment}' || $(this).val() == '{DefaultTargetServerContext.RoleAsPool}')
        r.show();
    else
        r.hide();
}}).change();");
                }),
                new ActionButtonContainer(
                    btnSave,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
