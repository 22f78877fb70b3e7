/*
 * Hosts the editor for creating or editing one predicate in a modal, with the predicate's concrete
 * type and optional current settings passed in the query string. The type is checked, its
 * Properties XML is wrapped in a persisted-object document and deserialized, and the editor host
 * is initialized either from the type alone (create) or from that instance (edit). On save, the
 * predicate is serialized again and its Properties element, display text, type name and assembly
 * name go back to the opener as modal close arguments.
 */
using System;
using System.Linq;
using System.Reflection;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System.Xml.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.Diagnostics;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [CanonicalUrl("/plans/edit-predicate")]
    [ModalPage]
    internal sealed class EditPredicatePage : CanonicalPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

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
        /// When absent, the page opens in edit mode; BuildUrl always sets it, so URLs built there
        /// open the create form.
        /// </summary>
        [YNQueryStringArgument(IsOptional = true)]
        bool? Create { get; set; }

        private PredicateEditorHost ctlPredicateEditorHost = new PredicateEditorHost();

        /// <summary>
        /// No Properties argument is written, so the create path starts from the type alone.
        /// </summary>
        public static string BuildUrl(Type predicateType, int? applicationId, int? environmentId, int? planActionGroupId) => CommonBuildMasterPageBase.BuildBaseUrl<EditPredicatePage>(
            CommonBuildMasterPageBase.Arg(nameof(PredicateType), predicateType),
            CommonBuildMasterPageBase.Arg(nameof(ApplicationId), applicationId),
            CommonBuildMasterPageBase.Arg(nameof(EnvironmentId), environmentId),
            CommonBuildMasterPageBase.Arg(nameof(PlanActionGroupId), planActionGroupId),
            CommonBuildMasterPageBase.Arg(nameof(Create), true)
        );
        protected override void CreateChildControls()
        {
            // Rejects a missing type, a type not derived from PredicateBase, and an abstract one
            // before any deserialization is attempted.
            if (this.PredicateType == null || !typeof(PredicateBase).IsAssignableFrom(this.PredicateType) || this.PredicateType.IsAbstract)
                throw new ArgumentException("The specified type is not a predicate.");

            // The attribute supplies the display name for the title; a concrete predicate type
            // without it is rejected the same way.
            var properties = PredicateType.GetCustomAttribute<PredicatePropertiesAttribute>();
            if (properties == null)
                throw new ArgumentException("The specified type is not a predicate.");
            // The root element is named after the type's full name and carries its assembly name,
            // with either the parsed Properties argument or an empty Properties element as its
            // only child; malformed XML in that argument makes XElement.Parse throw.
            var configuration = new XDocument(new XElement(PredicateType.FullName, new XAttribute("Assembly", PredicateType.Assembly.GetName().Name),
                 !string.IsNullOrWhiteSpace(Properties) ? XElement.Parse(this.Properties) : new XElement("Properties")));

            var prd = (PredicateBase)Util.Persistence.DeserializeFromPersistedObjectXml(configuration.ToString());

            this.ctlPredicateEditorHost.ExtensionSaved += new EventHandler<ExtensionSavedEventArgs<PredicateBase>>
                    (
                        (s, e) =>
                        {
                            // Only the Properties element is returned as XML, with an empty
                            // element used when serialization produced none.
                            this.CloseModalWindowWithArgs
                                (
                                    (XDocument.Parse(Util.Persistence.SerializeToPersistedObjectXml(e.Extension)).Descendants("Properties").FirstOrDefault() ?? new XElement("Properties")).ToString(),
                                    e.Extension.ToString(),
                                    e.Extension.GetType().FullName,
                                    e.Extension.GetType().Assembly.GetName().Name
                                );
                        }
                    );

            if (this.Create ?? false)
            {
                this.Title = "Create " + properties.Name + " Predicate";
                // A null id compares false here, so a missing, zero or negative PlanActionGroupId
                // selects the application and environment scope instead.
                if (PlanActionGroupId > 0)
                {
                    ctlPredicateEditorHost.Initialize(PredicateType, PlanActionGroupId, null, null);
                }
                else
                {
                    ctlPredicateEditorHost.Initialize(PredicateType, null, ApplicationId, EnvironmentId);
                }
            }
            else
            {
                this.Title = "Edit " + properties.Name + " Predicate";
                if (PlanActionGroupId > 0)
                {
                    this.ctlPredicateEditorHost.Initialize(prd, PlanActionGroupId, null, null);
                }
                else
                {
                    this.ctlPredicateEditorHost.Initialize(prd, null, ApplicationId, EnvironmentId);
                }
            }

            this.MainContent.Add(this.ctlPredicateEditorHost);
        }
    }
}
