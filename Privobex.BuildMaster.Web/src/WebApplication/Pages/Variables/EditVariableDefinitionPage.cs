/*
 * Shows a modal form that changes the value of one existing variable definition, found by the id
 * in the query string. The manage check runs in CreateChildControls against the loaded definition.
 * The save writes that definition's own name and scope ids back with the new value, so it replaces
 * that definition's value.
 */
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Domains = Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    [CanonicalUrl("/variables/definitions/edit")]
    [ModalPage]
    [Tag("variables")]
    [PageTitle("Edit Variable Value")]
    internal sealed class EditVariableDefinitionPage : BuildMasterPage, IPrivilegesValidator
    {
        public static string BuildUrl(int variableDefinitionId)
        {
            return BuildBaseUrl<EditVariableDefinitionPage>(
                Arg(nameof(VariableDefinitionId), variableDefinitionId)
            );
        }

        [QueryStringArgument]
        public int VariableDefinitionId { get; set; }

        protected override void CreateChildControls()
        {
            // An unknown id throws here, before any control is built or any check runs.
            var vdef = DB.Variables_GetVariableDefinition(this.VariableDefinitionId);
            if (vdef == null)
            {
                throw new System.InvalidOperationException("The specified variable definition was not found.");
            }

            // Comes after the null check because it needs the loaded definition.
            Privobex.BuildMaster.Util.Variables.ValidateManagePermissions(vdef);

            var txtValue = new ValidatingTextBox
            {
                DefaultText = "empty string",
                Text = vdef.Value_Text
            };

            var btnCreate = new PostBackButtonLink
            {
                InnerText = "Create"
            };

            // Only the value comes from the form; the name and all five scope ids are copied from
            // the loaded definition, so the scope cannot change here.
            btnCreate.Click += (s, e) =>
                {
                    DB.Variables_CreateOrUpdateVariableDefinition(
                        vdef.Variable_Name,                
                        environmentId: vdef.Environment_Id,
                        serverId: vdef.Server_Id,
                        applicationGroupId: vdef.ApplicationGroup_Id,
                        applicationId: vdef.Application_Id,
                        deployableId: vdef.Deployable_Id,
                        value: txtValue.Text,
                        convertExpressions: YNIndicator.No
                    );

                    this.CloseModalWindow();
                };

            // Shows the first non-null of the deployable, application, group, environment and
            // server names, else "global"; a definition with only Application_Name "Web" shows
            // Web.
            this.MainContent.Add(
                new SlimFormField(Domains.VariableScope.GetName(vdef.Scope_Code) + ": ", AH.CoalesceStr(vdef.Deployable_Name, vdef.Application_Name, vdef.ApplicationGroup_Name, vdef.Environment_Name, vdef.Server_Name, "global")),
                new SlimFormField("Name:", vdef.Variable_Name),
                new SlimFormField("Value:", txtValue),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Left empty; the page's permission check is the call made after the definition is loaded.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
