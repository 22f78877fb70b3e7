/*
 * Lists the predicate extensions that can be added, excluding group predicates, sorted by name,
 * each shown with its description and linked to the predicate editor in create mode.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.Web.ClientResources;
using Privobex.Web.HttpArgs;
using Privobex.Web.Modifiers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    [CanonicalUrl("/plans/select-predicate")]
    [PageTitle("Add Predicate")]
    [ModalPage(Width = 500, Height = 400)]
    internal sealed class SelectPredicatePage : CanonicalPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq171;

        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? PlanActionGroupId { get; set; }

        protected override void CreateChildControls()
        {
            // Each link passes this page's optional application, environment and plan action group
            // ids through unchanged, so the editor opens with the same scope; the filter drops any
            // type derived from GroupPredicateBase.
            this.MainContent.Add(
                ItemPickList.Create(
                    from p in ExtensionsManager.GetComponentsByProperties<PredicatePropertiesAttribute>()
                    where !p.ComponentType.IsSubclassOf(typeof(GroupPredicateBase))
                    orderby p.Name
                    select p,
                    p => p.Name,
                    p => p.Description,
                    p => EditPredicatePage.BuildUrl(p.ComponentType, this.ApplicationId, this.EnvironmentId, this.PlanActionGroupId)
                )
            );
        }
    }
}
