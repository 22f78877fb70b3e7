/*
 * Two modal pages let a user pick a list variable source type and then edit its settings. The
 * select page lists every registered ListVariableSource component, each linking to the edit page
 * with that component's type. The edit page starts from either a bare type for a new source or a
 * persisted XML configuration for an existing one. On save it closes the modal and hands back the
 * source's description as HTML plus its re-serialized configuration. ApplicationId is carried
 * through both pages and used for credential resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.ListVariableSources;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Editors;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Variables
{
    [CanonicalUrl("/variables/list/select")]
    [PageTitle("Select Variable List Source")]
    [ModalPage]
    internal sealed class SelectListVariableSourcePage : BuildMasterSimplePage
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        public static string BuildUrl(ApplicationId applicationId)
        {
            return BuildUrl<SelectListVariableSourcePage>(Arg("ApplicationId", applicationId));
        }
        protected override void CreateChildControls()
        {
            // Each pick-list item links to the edit page in its "new source" form, keeping the
            // current ApplicationId.
            this.MainContent.Add(
                new PickList(
                    ExtensionsManager.GetComponentsByBaseClass<ListVariableSource>()
                        .Select(c => new PickListItem(EditListVariableSourcePage.BuildUrl(this.ApplicationId, c.ComponentType), c.Name, c.Description))
                ),
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }

    [CanonicalUrl("/variables/list/edit")]
    [PageTitle("Select Variable List Source")]
    [ModalPage]
    internal sealed class EditListVariableSourcePage : BuildMasterSimplePage
    {
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Configuration { get; set; }
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }

        /// <summary>
        /// The Type overload opens an empty editor for a new source, and the string overload
        /// reloads an existing one from its persisted XML.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId, Type type) => BuildUrlBase<EditListVariableSourcePage>(Arg("ApplicationId", applicationId), Arg("Type", type));
        public static string BuildUrl(ApplicationId applicationId, string configuration) => BuildUrlBase<EditListVariableSourcePage>(Arg("ApplicationId", applicationId), Arg("Configuration", configuration));

        public override Task ProcessRequestAsync(HttpContext context)
        {
            // With neither a configuration nor a type there is nothing to edit, so the request
            // goes back to the select page and skips base processing.
            if (string.IsNullOrEmpty(this.Configuration) && this.Type == null)
            {
                context.Response.Redirect(SelectListVariableSourcePage.BuildUrl(this.ApplicationId));
                return Task.FromResult<object>(null);
            }

            return base.ProcessRequestAsync(context);
        }
        protected override void CreateChildControls()
        {
            ListVariableSource instance;
            ExtensionEditor editor;

            // A non-empty Configuration takes precedence over Type when both arrive.
            if (string.IsNullOrEmpty(this.Configuration))
            {
                editor = ListVariableSourceEditor.GetEditor(this.Type);
                instance = null;
            }
            else
            {
                instance = Persistence.DeserializeFromPersistedObjectXml<ListVariableSource>(this.Configuration);
                editor = ListVariableSourceEditor.GetEditor(instance.GetType());
                editor.BindToInstance(instance);
            }

            // Credentials are resolved in the scope of the optional application, with the second
            // argument left null.
            editor.EditorContext = new CredentialResolutionContext((int?)this.ApplicationId, null);

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                // A new source is only constructed at save time, through Type's parameterless
                // constructor. An existing deserialized instance is reused and overwritten.
                instance = (instance ?? (ListVariableSource)Activator.CreateInstance(this.Type));
                editor.WriteToInstance(instance);
                // The opener receives both the HTML description and the XML, which can later be
                // passed back through the configuration BuildUrl overload.
                this.CloseModalOptions = new CloseModalOptions { CloseModalArgs = new { html = instance.GetDescription().ToHtml(), configuration = Persistence.SerializeToPersistedObjectXml(instance) } };
            };

            this.MainContent.Add(
                editor.EditorControl,
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
