/*
 * Asks for confirmation before deleting one extension configuration profile, identified by the
 * ProfileId query argument, and deletes it when the red Delete button posts back. The profile row
 * is read to show its name, and the extension name shown is derived from the ConfigurerType
 * argument. The delete itself uses only ProfileId.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    [CanonicalUrl("/administration/extensions/delete-configuration-profile")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAgentsAndExtensions)]
    [ModalPage]
    [Tag("extensibility")]
    internal sealed class DeleteConfigurationProfilePage : BuildMasterPage
    {
        /// <summary>
        /// The argument keys match the two query-bound properties below; ConfigurerType is passed
        /// as the configurer's type-and-assembly string.
        /// </summary>
        public static string BuildUrl(string configurerType, int profileId)
        {
            return BuildBaseUrl<DeleteConfigurationProfilePage>(
                Arg("ConfigurerType", configurerType),
                Arg("ProfileId", profileId)
            );
        }

        [QueryStringArgument]
        public string ConfigurerType { get; set; }
        [QueryStringArgument]
        public int ProfileId { get; set; }

        protected override void CreateChildControls()
        {
            this.Title = "Delete Configuration Profile";

            var deleteButton = new PostBackButtonLink { InnerText ="Delete", Class = "button solid red" };
            // Deleting happens only on postback, so merely viewing the page changes no data; the
            // modal is closed afterwards.
            deleteButton.Click += (s, e) =>
            {
                DB.ExtensionConfiguration_DeleteConfiguration(this.ProfileId);
                this.CloseModalWindow(true);
            };

            // Takes the text after the first comma: for "Ns.Configurer, Ext.Assembly" that is "
            // Ext.Assembly", leading space included. With no comma, IndexOf gives -1, so the whole
            // string is used.
            string name = this.ConfigurerType.Substring(this.ConfigurerType.IndexOf(",") + 1);

            var cfg = DB.ExtensionConfiguration_GetConfigurationById(this.ProfileId);

            this.MainContent.Add(
                new InfoBox { 
                    BoxType = InfoBoxType.Error, 
                    Controls = { 
                        new System.Web.UI.LiteralControl("Are you sure you want to delete the "),
                        new Element("b") { InnerText = cfg.Profile_Name },
                        new System.Web.UI.LiteralControl(" profile for the "),
                        new Element("b") { InnerText =  name },
                        new System.Web.UI.LiteralControl(" extension? <br/><br/> This cannot be undone.")
                    } 
                },
                new ActionButtonContainer(
                    deleteButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
