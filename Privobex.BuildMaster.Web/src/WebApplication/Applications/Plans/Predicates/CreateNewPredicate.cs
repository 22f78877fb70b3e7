/*
 * Lists every registered predicate extension so the user can pick one to create. Each list item
 * links to EditPredicate and passes four things: the chosen type, the action group id, the
 * position in the predicate tree, and the current serialized predicate configuration.
 * EditPredicate can then insert the new predicate into that tree. The configuration lives only in
 * query strings; it is decoded when read and encoded again when passed on.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans.Predicates
{
    [Tag("deployment-plans")]
    [Tag("actions")]
    public sealed class CreateNewPredicate : LegacyPopUpPageBase
    {
        /// <summary>
        /// Missing parameter yields an empty string, which URL-encodes back to an empty value in
        /// the forwarded link.
        /// </summary>
        private string PredicateConfiguration
        {
            get { return HttpUtility.UrlDecode(this.Request.QueryString["predicateConfiguration"] ?? string.Empty); }
        }

        public CreateNewPredicate()
        {
            this.Title = "Create New Predicate";
        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq161;
            }
        }
        protected override Web.Security.SecuredTask[] TasksPerformed
        {
            get
            {
                return new Web.Security.SecuredTask[]
				{
					Web.Security.SecuredTask.ManageDeploymentPlans
				};
            }
        }
        private int PlanActionGroupId
        {
            get { return this.parseQueryStringId("planActionGroupId"); }
        }

        protected override void CreateChildControls()
        {
            // Items come from all components carrying PredicatePropertiesAttribute; each item's
            // link is built per component when the list asks for it.
            this.MainContent.Add(
                new PageHeading
                {
                    Description = "Select the predicate type to create. The predicate will be evaluated whenever a build execution is run."
                },
                new ItemPickList<ExtensionComponent<PredicatePropertiesAttribute>>
                {
                    ItemCollectionSource = ExtensionsManager.GetComponentsByProperties<PredicatePropertiesAttribute>(),
                    GetItemTitle = p => p.Name,
                    GetItemDescription = p => p.Description,
                    GetItemNavigateUrl = p => this.GetEditPredicateUrl(p)
                }
            );
        }

        private string GetEditPredicateUrl(ExtensionComponent<PredicatePropertiesAttribute> predicate)
        {
            // predicateType is written as "full type name,assembly name", for example
            // "Ns.MyPredicate,MyAssembly", which EditPredicate passes to Type.GetType. The path
            // value is forwarded exactly as received. The configuration is encoded again because
            // the property returned it decoded.
            return WUtil.RoutedUrl<EditPredicate>() + string.Format(
                "?predicateType={0},{1}&planActionGroupId={2}&path={3}&predicateConfiguration={4}",
                predicate.ComponentType,
                predicate.ComponentType.Assembly.GetName().Name,
                this.PlanActionGroupId,
                this.Request.QueryString["path"],
                HttpUtility.UrlEncode(this.PredicateConfiguration)
            );
        }
    }
}
