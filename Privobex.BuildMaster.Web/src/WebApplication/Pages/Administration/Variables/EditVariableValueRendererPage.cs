/*
 * Modal form that creates or edits a variable value renderer. Given an id, it loads that renderer
 * and edits it. Without one, and given ApplicationId and PrefixedVariableName, it first looks for
 * a matching renderer in that application and redirects to edit it. On save, a user without the
 * global task is checked against the picked application. The form may then create the named
 * variable on the application, and it always creates or updates the renderer before closing. One
 * LazyAsync record feeds the privilege check, the title, the field defaults and the picker's
 * selection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.ExecutionEngine;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [ModalPage(MinimumHeight = 400)]
    [PageTitle("Create Variable Value Renderer")]
    [CanonicalUrl("/administration/variables/value-renderers/edit")]
    internal sealed class EditVariableValueRendererPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Same pair of sync and async lookups as on the delete page. With a null
        /// VariableValueRendererId, a missing record comes through as null.
        /// </summary>
        private readonly LazyAsync<VariableValueRenderers_Extended> getRenderer;

        public EditVariableValueRendererPage()
        {
            getRenderer = new LazyAsync<VariableValueRenderers_Extended>(
                () => new Context().VariableValueRenderers_GetVariableValueRenderer(this.VariableValueRendererId),
                () => new Context().VariableValueRenderers_GetVariableValueRendererAsync(this.VariableValueRendererId)
            );
        }

        public void ValidatePrivileges()
        {
            // user with this privilege can do everything
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_Render_Manage))
                return;

            // For a new renderer there is no record, so the query string ApplicationId is used
            // instead; when both are null, the scoped check receives null.
            var applicationId = this.getRenderer.Value?.Application_Id ?? this.ApplicationId;
            WebUserContext.ValidatePrivileges(
                BuildMasterSecuredTask.Variables_Render_Manage_ApplicationVariables,
                applicationId: applicationId
            );
        }


        [QueryStringArgument(IsOptional = true)]
        public int? VariableValueRendererId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string PrefixedVariableName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string VariableValue { get; set; }


        /// <summary>
        /// variableName fills PrefixedVariableName. For example, BuildUrl(applicationId: 5,
        /// variableName: "$Ver") opens the create form for the application with id 5.
        /// </summary>
        public static string BuildUrl(int? variableValueRendererId = null, string variableName = null, int? applicationId = null, string variableValue = null)
        {
            return HttpArgumentProvider.BuildUrl<EditVariableValueRendererPage>(
                Arg(nameof(VariableValueRendererId), variableValueRendererId),
                Arg(nameof(PrefixedVariableName), variableName),
                Arg(nameof(ApplicationId), applicationId),
                Arg(nameof(VariableValue), variableValue)
            );
        }

        protected override async Task CreateChildControlsAsync()
        {
            var renderer = await this.getRenderer.ValueAsync;

            if (renderer != null)
            {
                this.Title = $"Edit {renderer.Variable_Name} Value Renderer";
            }
            else if (this.ApplicationId != null && this.PrefixedVariableName != null)
            {
                // The name match ignores case, so "$ver" finds a stored "$VER" in the same
                // application. The redirect carries only the id and ApplicationId, so
                // PrefixedVariableName and VariableValue are dropped and the next save creates no
                // variable.
                var found = (await new Context().VariableValueRenderers_GetVariableValueRenderersAsync()).Where(r => r.Application_Id == this.ApplicationId && string.Equals(r.Variable_Name, this.PrefixedVariableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (found != null)
                {
                    this.RedirectAndCompleteRequest(BuildUrl(variableValueRendererId: found.VariableValueRenderer_Id, applicationId: this.ApplicationId));
                    return;
                }
            }

            // True only for holders of the global task. Its negation is passed to the picker, and
            // it decides whether Save runs the scoped check.
            var canCreate = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Variables_Render_Manage);
            var txtName = new SimpleInput
            {
                Required = true,
                MaxLength = 50,
                Value = renderer?.Variable_Name ?? this.PrefixedVariableName,
                ServerValidate = v =>
                {
                    // if missing a leading $, % or @, assume they meant to use a variable
                    v = EnsurePrefix(v);

                    // Validation runs on the prefixed text: "Ver" is checked as "$Ver", and a null
                    // TryParse result fails with the given message.
                    return new ValidationResults(
                        RuntimeVariableName.TryParse(v) != null,
                        "Variable must be a valid variable name."
                    );
                }
            };
            var txtRender = new ValidatingTextBox
            {
                Required = true,
                Text = renderer?.Render_Text,
                TextMode = TextBoxMode.MultiLine,
                Rows = 5
            };
            var ddlApplicationsAndGroups = await ApplicationAndGroupPicker.CreateAsync(!canCreate);

            // An application selection takes precedence. The renderer's group is selected only
            // when neither the renderer nor the query string gives an application.
            if (renderer?.Application_Id != null || this.ApplicationId != null)
            {
                ddlApplicationsAndGroups.SelectedApplicationId = renderer?.Application_Id ?? this.ApplicationId;
            }
            else if (renderer?.ApplicationGroup_Id != null)
            {
                ddlApplicationsAndGroups.SelectedApplicationGroupId = renderer?.ApplicationGroup_Id;
            }

            this.MainContent.Add(
                new Div(
                    new SlimFormField("Name:", txtName),
                    new SlimFormField("Applies to application/group:", ddlApplicationsAndGroups)
                ),
                new SlimFormField("Render as:", txtRender)
                {
                    HelpText = new LiteralHtml("A value renderer is specified as HTML. See <a target=\"_blank\" href=\"https://docs.example/support/documentation/buildmaster/administration/value-renderers?utm_source=buildmaster&utm_medium=valuerenderer&utm_campaign=bminternal6\">our documentation for guidance and use-cases</a>.")
                },
                new ActionButtonContainer(
                    new LeftAlignedButtonContainer(
                        new ButtonLink(DeleteVariableValueRendererPage.BuildUrl(this.VariableValueRendererId.GetValueOrDefault()), "Delete Value Renderer...")
                        {
                            // Hidden while creating. In that case GetValueOrDefault gives the
                            // delete URL an id of 0, but the link is never shown.
                            Visible = this.VariableValueRendererId != null,
                            Class = "button solid red"
                        }
                    ),
                    new PostBackButtonLink
                    {
                        InnerText = "Save",
                        ClickAsync = async () =>
                        {
                            // The check runs at save time against the picker's current selection,
                            // since the user may have changed the application after the page-level
                            // check.
                            if (!canCreate)
                            {
                                WebUserContext.ValidatePrivileges(
                                    BuildMasterSecuredTask.Variables_Render_Manage_ApplicationVariables,
                                    applicationId: ddlApplicationsAndGroups.SelectedApplicationId
                                );
                            }

                            // if we were passed a var name and var value on an application and the var is not accessible there, create it
                            if (this.ApplicationId != null && this.PrefixedVariableName != null && this.VariableValue != null && !BuildMasterVariable.GetVariablesAccessibleFromScope(new SimpleBuildMasterContext(applicationId: this.ApplicationId), this.PrefixedVariableName.TrimStart('$', '@', '%')).Any(v => v.Name.Equals(RuntimeVariableName.Parse(this.PrefixedVariableName))))
                            {
                                // Reached only when all three query values are present and no
                                // variable with the parsed name is accessible from the
                                // application. The lookup uses the name without its leading sigil,
                                // while the match compares full parsed names.
                                var parsed = Util.Variables.ExtractVariableData(this.PrefixedVariableName, this.VariableValue);
                                // The variable goes on the query string ApplicationId, not on the
                                // application chosen in the picker.
                                await new Privobex.BuildMaster.Data.DB.Context().Variables_CreateOrUpdateVariableAsync(parsed.Name.Name, parsed.VariableTypeCode, parsed.Value, Application_Id: ApplicationId);
                            }

                            // The name is trimmed before the prefix is added, so " ver " is saved
                            // as "$ver". A null VariableValueRendererId is passed through when no
                            // renderer was loaded.
                            await new Privobex.BuildMaster.Data.DB.Context().VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync(
                                name: EnsurePrefix(txtName.Value.Trim()),
                                render: txtRender.Text,
                                applicationId: ddlApplicationsAndGroups.SelectedApplicationId,
                                applicationGroupId: ddlApplicationsAndGroups.SelectedApplicationGroupId,
                                variableValueRendererId: this.VariableValueRendererId
                            );

                            // Passes true only when the modal was opened with an ApplicationId.
                            this.CloseModalWindow(this.ApplicationId != null);
                        }
                    },
                    new CloseModalButtonLink()
                )
            );
        }

        private static string EnsurePrefix(string v)
        {
            return v.StartsWith("@") || v.StartsWith("%") || v.StartsWith("$") ? v : "$" + v;
        }
    }
}
