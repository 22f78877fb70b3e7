using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments
{
    /// <summary>
    /// Modal page naming an environment and its parent: a new one (no id) or an existing one.
    /// </summary>
    [ModalPage]
    [CanonicalUrl("/administration/environments/edit-environment")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EnvironmentEdit)]
    internal sealed class CreateOrEditEnvironmentPage : BuildMasterSimplePage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }

        public static string BuildUrl(int? environmentId = null) => HttpArgumentProvider.BuildUrl<CreateOrEditEnvironmentPage>(Arg(nameof(EnvironmentId), environmentId));

        protected override void CreateChildControls()
        {
            var environment = this.EnvironmentId == null ? null : DB.Environments_GetEnvironment(this.EnvironmentId).Environments_Extended.First();
            this.Title = environment == null ? "Create Environment" : "Edit " + environment.Environment_Name + " Environment";

            var txtEnvironmentName = new SimpleInput
            {
                Required = true,
                Value = environment?.Environment_Name,
                ServerValidate = value =>
                {
                    if (DB.Environments_GetEnvironments().Any(e => string.Equals(e.Environment_Name.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase) && e.Environment_Id != environment?.Environment_Id))
                        return new ValidationResults(false, "Environments must have a unique name");

                    return CommonNameValidator.Environment(value);
                }
            };
            var ddlParentEnvironment = new EnvironmentPicker { SelectedEnvironmentId = environment?.Parent_Environment_Id };

            var btnSave = new PostBackButtonLink { InnerText = environment == null ? "Create Environment" : "Save" };
            btnSave.Click += (s, e) =>
            {
                if (!this.IsValid)
                    return;

                int environmentId = DB.Environments_CreateOrUpdateEnvironment(txtEnvironmentName.Value, null, ddlParentEnvironment.SelectedEnvironmentId, null, this.EnvironmentId).Value;
                WebUserContext.InvalidateCache();
                this.CloseModalWindow(EnvironmentPage.BuildUrl(environmentId));
            };

            this.MainContent.Add(
                new SlimFormField("Environment name:", txtEnvironmentName),
                new SlimFormField("Parent environment:", ddlParentEnvironment),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
