/*
 * Creates or edits one predicate inside a group-predicate tree that travels in the query string as
 * serialized XML. On load, the editor host starts in one of two ways. If the requested type is
 * given, it creates a new predicate of that type; otherwise it edits the existing predicate found
 * at the path. When the host raises ExtensionSaved, the tree is rebuilt from the query string and
 * the saved predicate is added or set at the path. The result is serialized and sent back to
 * Overview in a redirect URL, so no predicate state is kept between requests except in URLs.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans.Predicates
{
    [Tag("actions")]
    [Tag("deployment-plans")]
    public sealed class EditPredicate : LegacyPopUpPageBase
    {
        /// <summary>
        /// Created with the page so the constructor can subscribe to its saved event before the
        /// host is added to the page.
        /// </summary>
        private PredicateEditorHost ctlPredicateEditorHost = new PredicateEditorHost();

        private string PredicateConfiguration
        {
            get { return HttpUtility.UrlDecode(this.Request.QueryString["predicateConfiguration"] ?? string.Empty); }
        }
        /// <summary>
        /// Deserialized anew on every access, so each caller gets its own tree; an empty
        /// configuration gives an empty AND group, letting the first predicate be added at the
        /// root.
        /// </summary>
        private GroupPredicateBase CurrentPredicates
        {
            get
            {
                if (string.IsNullOrEmpty(this.PredicateConfiguration))
                    return new AndGroupPredicate { Predicates = new PredicateBase[0] };
                else
                    return (GroupPredicateBase)Privobex.BuildMaster.Util.Persistence.DeserializeFromPersistedObjectXml(this.PredicateConfiguration);
            }
        }
        /// <summary>
        /// Expects the "type name,assembly name" form built by CreateNewPredicate; when the
        /// parameter is absent the page works in edit mode.
        /// </summary>
        private Type PredicateType
        {
            get
            {
                if (string.IsNullOrEmpty(this.Request.QueryString["predicateType"]))
                    return null;
                else
                    return Type.GetType(this.Request.QueryString["predicateType"]);
            }
        }
        private string PredicatePath
        {
            get { return this.Request.QueryString["path"]; }
        }
        /// <summary>
        /// True when the path selects a group, meaning the saved predicate is added into it; false
        /// means the predicate at that path is replaced.
        /// </summary>
        private bool AddingNewPredicate
        {
            get { return Privobex.BuildMaster.Util.Predicates.FromPath(this.CurrentPredicates, this.PredicatePath) is GroupPredicateBase; }
        }

        public EditPredicate()
        {
            // Adding the host in PreInit places it in the control tree before view state is loaded
            // and postback events fire, so its saved event can be raised.
            this.PreInit += delegate { this.MainContent.Add(this.ctlPredicateEditorHost); };
            this.Load += new EventHandler(EditPredicate_Load);
            this.ctlPredicateEditorHost.ExtensionSaved += new EventHandler<Privobex.BuildMaster.Web.Controls.Extensions.Internal.ExtensionSavedEventArgs<PredicateBase>>(ctlPredicateEditorHost_ExtensionSaved);
        }

        void ctlPredicateEditorHost_ExtensionSaved(object sender, Privobex.BuildMaster.Web.Controls.Extensions.Internal.ExtensionSavedEventArgs<PredicateBase> e)
        {
            string serializedPredicates;
            // Both branches work on a freshly deserialized tree built from the unchanged query
            // string, so the path still refers to the same node it did when the editor was
            // initialized.
            if (this.AddingNewPredicate)
            {
                serializedPredicates = Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(
                    Privobex.BuildMaster.Util.Predicates.AddTo(this.CurrentPredicates, e.Extension, this.PredicatePath)
                );
            }
            else
            {
                serializedPredicates = Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(
                    Privobex.BuildMaster.Util.Predicates.SetAt(this.CurrentPredicates, e.Extension, this.PredicatePath)
                );
            }

            // The updated tree replaces the old configuration in the Overview URL; it must be
            // URL-encoded because serialized XML contains characters that are reserved in query
            // strings.
            this.Response.Redirect(
                WUtil.RoutedUrl<Overview>(
                    "planActionGroupId=" + this.PlanActionGroupId,
                    "predicateConfiguration=" + HttpUtility.UrlEncode(serializedPredicates)
                )
            );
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

        private void EditPredicate_Load(object sender, EventArgs e)
        {
            // A predicateType is present only on links from CreateNewPredicate, meaning create
            // mode; without it, the predicate already at the path is edited.
            if (this.PredicateType != null)
            {
                this.ctlPredicateEditorHost.Initialize(this.PredicateType, this.PlanActionGroupId, this.ApplicationId);
                // The title uses the Name from the type's ExtensionPropertiesAttribute.
                this.Title = string.Format("Create New {0}", Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(this.PredicateType).Name);
            }
            else
            {
                // FromPath runs on two separately deserialized trees here, but both come from the
                // same query string, so the title names the type of the predicate being edited.
                this.ctlPredicateEditorHost.Initialize(Privobex.BuildMaster.Util.Predicates.FromPath(this.CurrentPredicates, this.PredicatePath), this.PlanActionGroupId, this.ApplicationId);
                this.Title = string.Format("Edit {0}", Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<ExtensionPropertiesAttribute>(Privobex.BuildMaster.Util.Predicates.FromPath(this.CurrentPredicates, this.PredicatePath).GetType()).Name);
            }
        }
    }
}
