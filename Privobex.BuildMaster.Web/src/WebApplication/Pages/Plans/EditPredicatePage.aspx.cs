/*
 * Shows a modal editor for a predicate extension, either creating one of PredicateType or editing
 * one whose settings arrive as Properties XML in the query string. CreateChildControls checks the
 * type and rebuilds an instance from that XML. It then initializes the editor host in create or
 * edit mode, scoped either to a plan action group or to an application and environment. On save,
 * the extension is serialized again, and its Properties element, display name, type name and
 * assembly name are handed back through CloseModalWindowWithArgs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Serialization;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage]
    [CanonicalUrl("/plans/edit-predicate")]
    [Tag("predicates")]
    [Tag("deployment-plans")]
    internal sealed class EditPredicatePage : BuildMasterPage
    {
        /// <summary>
        /// Built with the page, then wired, initialized and added in CreateChildControls.
        /// </summary>
        private readonly PredicateEditorHost ctlPredicateEditorHost = new PredicateEditorHost();

        [QualifiedTypeQueryStringArgument]
        public Type PredicateType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? PlanActionGroupId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Properties { get; set; }
        /// <summary>
        /// Y/N flag. When it is null or false, the page opens in edit mode.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        private bool? Create { get; set; }

        /// <summary>
        /// Always sets Create to true, so these URLs open the create mode, and no Properties are
        /// passed.
        /// </summary>
        public static string BuildUrl(Type predicateType, int? applicationId, int? environmentId, int? planActionGroupId)
        {
            return BuildBaseUrl<EditPredicatePage>(Arg(nameof(PredicateType), predicateType), Arg(nameof(ApplicationId), applicationId), Arg(nameof(EnvironmentId), environmentId), Arg(nameof(PlanActionGroupId), planActionGroupId), Arg(nameof(Create), true));
        }

        protected override void CreateChildControls()
        {
            // The type must be a concrete subclass of PredicateBase.
            if (this.PredicateType == null || !this.PredicateType.IsSubclassOf(typeof(PredicateBase)) || this.PredicateType.IsAbstract)
                throw new ArgumentException("predicateType");

            // load the predicate with configured properties
            PredicateBase extension = (PredicateBase)Persistence.DeserializeFromPersistedObjectXml(
                new XDocument(
                    new XElement(PredicateType.FullName,
                        new XAttribute("Assembly", PredicateType.Assembly.GetName().Name),
                        !string.IsNullOrWhiteSpace(this.Properties) ? XElement.Parse(this.Properties) : new XElement("Properties")
                    )
                ).ToString()
            );

            // get the predicate name
            string predicateName = ReflectionExtensions.GetCustomAttribute<DisplayNameAttribute>(this.PredicateType)?.DisplayName;

            // handle when the predicate is saved on the editor
            this.ctlPredicateEditorHost.ExtensionSaved += (s, e) =>
            {
                // serialize the extension and keep only its properties element
                var newSettings = (
                    XDocument.Parse(
                        Persistence.SerializeToPersistedObjectXml(e.Extension)
                    ).Descendants("Properties").FirstOrDefault() ?? new XElement("Properties")
                ).ToString();

                // The display name returned to the opener is the extension's ToString result.
                var extensionName = e.Extension.ToString();
                var typeName = e.Extension.GetType().FullName;
                string assemblyName = e.Extension.GetType().Assembly.GetName().Name;

                // The anonymous object's property names are what the opener receives.
                this.CloseModalWindowWithArgs(new
                {
                    properties = newSettings,
                    displayName = extensionName,
                    typeName,
                    assemblyName
                });
            };

            if (Create == true)
            {
                this.Title = "Create " + predicateName + " Predicate";
                // A positive group id scopes the editor to that group alone. A null or
                // non-positive id makes the comparison false, so the editor falls back to
                // ApplicationId and EnvironmentId; for example, a PlanActionGroupId of 0 with
                // ApplicationId 3 uses application 3.
                if (PlanActionGroupId > 0)
                    ctlPredicateEditorHost.Initialize(PredicateType, PlanActionGroupId, null, null);
                else
                    ctlPredicateEditorHost.Initialize(PredicateType, null, ApplicationId, EnvironmentId);
            }
            else
            {
                this.Title = "Edit " + predicateName + " Predicate";
                // Edit mode passes the instance rebuilt from Properties, so the editor starts with
                // the existing values, not a fresh type.
                if (PlanActionGroupId > 0)
                    ctlPredicateEditorHost.Initialize(extension, PlanActionGroupId, null, null);
                else
                    ctlPredicateEditorHost.Initialize(extension, null, ApplicationId, EnvironmentId);
            }

            // Added only after initialization, with the save handler already attached.
            MainContent.Add(ctlPredicateEditorHost);
        }
    }
}
