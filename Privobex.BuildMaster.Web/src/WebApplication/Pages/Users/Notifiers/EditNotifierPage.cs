/*
 * Modal editor for one notifier or trigger. Given an existing id, it loads that notifier;
 * otherwise it starts a new one of the extension type named in the query string. Both paths
 * initialize a NotifierEditorHost and title the page from it or from the type's extension
 * properties. The page then shows the extension's description above the editor and closes the
 * modal once the editor reports a save.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Notifiers;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Notifiers;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users.Notifiers
{
    [ModalPage]
    [CanonicalUrl("/users/notifiers/edit")]
    [Tag("notifiers")]
    internal sealed class EditNotifierPage : BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? NotifierId { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type NotifierType { get; set; }
        [YNQueryStringArgument(IsOptional = true)]
        public bool IsTrigger { get; set; }

        public static string BuildUrl(int notifierId, bool isTrigger)
        {
            return BuildBaseUrl<EditNotifierPage>(Arg("NotifierId", notifierId), Arg("IsTrigger", isTrigger));
        }
        public static string BuildUrl(Type notifierType, bool isTrigger)
        {
            return BuildBaseUrl<EditNotifierPage>(Arg("NotifierType", notifierType), Arg("IsTrigger", isTrigger));
        }

        protected override void CreateChildControls()
        {
            var editor = new NotifierEditorHost();
            // An id wins over a type when both are in the query string, and with neither, the
            // create path runs with a null type.
            if (this.NotifierId != null)
            {
                editor.Initialize(this.NotifierId.Value);
                // NotifierName is read only after Initialize has run, and the title depends on
                // that order.
                this.Title = string.Format("Edit {0} {1}", editor.NotifierName, this.IsTrigger ? "Trigger" : "Notifier");
            }
            else
            {
                editor.Initialize(this.NotifierType);
                this.Title = string.Format("Create New {0} {1}", this.NotifierType.GetCustomAttribute<ExtensionPropertiesAttribute>().Name, this.IsTrigger ? "Trigger" : "Notifier");
            }
            this.MainContent.Add(
                new P(editor.ExtensionType.GetCustomAttribute<ExtensionPropertiesAttribute>().Description),
                editor
            );

            editor.ExtensionSaved += (s, e) => CloseModalWindow();
        }
    }
}
