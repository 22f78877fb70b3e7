/*
 * Hosts the extension configurer editor in a modal, either creating a new profile or editing an
 * existing one, depending on whether ProfileId is given. The editor host is initialized with the
 * configurer type and the optional id. When the host reports a save, the page either closes the
 * modal or redirects to RedirectUrl.
 */
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Serialization;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.BuildMaster.Extensibility.Configurers.Extension;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Extensibility;
using System;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [ModalPage]
    [Tag("extensibility")]
    [CanonicalUrl("/administration/extensions/edit-configuration-profile")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAgentsAndExtensions)]
    internal sealed class EditConfigurationProfilePage : BuildMasterPage
    {
        /// <summary>
        /// Parsed from the query string as a qualified type name and passed unchanged to the editor
        /// host.
        /// </summary>
        [QualifiedTypeQueryStringArgument]
        public Type ConfigurerType { get; set; }
        /// <summary>
        /// Absent for a new profile; its presence alone switches the title to edit mode.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? ProfileId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ProfileName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string RedirectUrl { get; set; }

        /// <summary>
        /// This overload sets a return address but no profile id, so the page it links to always
        /// opens in create mode.
        /// </summary>
        public static string BuildUrl(Type configurerType, string redirectUrl)
        {
            return BuildBaseUrl<EditConfigurationProfilePage>(
                Arg("ConfigurerType", configurerType),
                Arg("RedirectUrl", redirectUrl)
            );
        }
        public static string BuildUrl(Type configurerType, int? profileId = null, string profileName = null)
        {
            return BuildBaseUrl<EditConfigurationProfilePage>(
                Arg("ConfigurerType", configurerType),
                Arg("ProfileId", profileId),
                Arg("ProfileName", profileName)
            );
        }

        protected override void CreateChildControls()
        {
            this.Title = ProfileId.HasValue ? string.Format("Edit {0} Profile", this.ProfileName) : "Create Configuration Profile";

            var p = new ExtensionConfigurerEditorHost();
            p.Initialize(ConfigurerType, ProfileId);

            p.ExtensionSaved += (s, e) =>
            {
                // The redirect happens only for a non-empty RedirectUrl that WUtil.IsLocalUrl
                // accepts; any other value, including a missing one, just closes the modal.
                if (string.IsNullOrEmpty(this.RedirectUrl) || !WUtil.IsLocalUrl(this.RedirectUrl))
                    this.CloseModalWindow();
                else 
                    this.Response.Redirect(this.RedirectUrl);
            };

            this.MainContent.Add(p);
        }
    }
}
