/*
 * Modal page that hosts the provider editor, either for an existing provider given by ProviderId
 * or for a new one of the type given by ProviderType; both arguments are optional. The page title
 * depends on whether a type was supplied. Once the editor raises ExtensionSaved, the modal closes.
 */
using System;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers
{
    [ModalPage(MinimumWidth = 640, MinimumHeight = 480)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageServerSettings)]
    [Tag("source-control")]
    [Tag("issue-tracking")]
    [Tag("configuration")]
    [CanonicalUrl("/administration/providers/edit")]
    internal sealed class EditProviderPage : BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ProviderId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type ProviderType { get; set; }

        /// <summary>
        /// The two BuildUrl overloads each set exactly one argument: the id of a provider to edit,
        /// or the type of a provider to create.
        /// </summary>
        public static string BuildUrl(int providerId)
        {
            return HttpArgumentProvider.BuildUrl<EditProviderPage>(Arg("ProviderId", providerId));
        }
        public static string BuildUrl(Type providerType)
        {
            return HttpArgumentProvider.BuildUrl<EditProviderPage>(Arg("ProviderType", providerType));
        }

        protected override void CreateChildControls()
        {
            // A missing ProviderId becomes 0, which is what the editor receives in the create
            // case.
            int pId = this.ProviderId.GetValueOrDefault();
            var pType = this.ProviderType;

            var editor = new SourceControlProviderEditorHost();
            if (pType == null)
            {
                editor.Initialize(pId, pType);
                this.Title = "Edit Provider";
            }
            else
            {
                editor.Initialize(pId, pType);
                this.Title = "Create New Provider";
            }
            this.MainContent.Add(editor);

            editor.ExtensionSaved += (_s, _e) =>
            {
                this.CloseModalWindow(true);
            };
        }
    }
}
