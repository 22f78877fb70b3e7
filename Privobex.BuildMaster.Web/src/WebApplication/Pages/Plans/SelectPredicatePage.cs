/*
 * Lists the predicate types available to add, as a pick list in a small modal, and links each one
 * to the predicate editor. The list holds every registered PredicateBase component except
 * subclasses of GroupPredicateBase, sorted by name. Each entry shows the component's name and
 * description.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.Applications;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/select-predicate")]
    [ModalPage(Width = 500, Height = 400)]
    [PageTitle("Add Predicate")]
    [Tag("predicates")]
    internal sealed class SelectPredicatePage : BuildMasterPage
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? PlanActionGroupId { get; set; }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                ItemPickList.Create(
                    ExtensionsManager.GetComponentsByBaseClass<PredicateBase>().Where(p => !p.ComponentType.IsSubclassOf(typeof(GroupPredicateBase))).OrderBy(p => p.Name),
                    p => p.Name,
                    getItemDescription: p => p.Description,
                    getItemNavigateUrl: p => EditPredicatePage.BuildUrl(p.ComponentType, this.ApplicationId, this.EnvironmentId, this.PlanActionGroupId)
                )
            );
        }
    }
}
