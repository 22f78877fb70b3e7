/*
 * Renders a pop-up page that shows an action group's predicate tree, read from the URL-encoded
 * predicateConfiguration query value, with add, edit and delete links on its nodes. The whole tree
 * travels in the query string. CurrentPredicates deserializes it on every access, each link
 * carries the serialized tree plus a comma-separated index path to one node, and each delete link
 * points back to this page with a tree already serialized without that node. The Close button's
 * script copies the final configuration, a rendered display tree and a reopening link into the
 * parent page, then closes the dialog.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans.Predicates
{
    [Tag("actions")]
    [Tag("deployment-plans")]
    public sealed class Overview : LegacyPopUpPageBase
    {
        private string PredicateConfiguration
        {
            // A missing value becomes an empty string, which CurrentPredicates treats as having no
            // predicates at all.
            get { return HttpUtility.UrlDecode(this.Request.QueryString["predicateConfiguration"] ?? string.Empty); }
        }
        private GroupPredicateBase CurrentPredicates
        {
            get
            {
                // A new object is deserialized on each access, and it is cast to a group, so the
                // persisted root must be a group predicate.
                if (string.IsNullOrEmpty(this.PredicateConfiguration))
                    return null;
                else
                    return (GroupPredicateBase)Privobex.BuildMaster.Util.Persistence.DeserializeFromPersistedObjectXml(this.PredicateConfiguration);
            }
        }

        private DataRow planRow;

        public Overview()
        {
            this.Title = "Predicates";
            // This runs in the constructor, so planActionGroupId must already be readable from the
            // query string when the page object is created.
            this.planRow = StoredProcs.Plans_GetPlanActionGroup(PlanActionGroupId).ExecuteDataRow();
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
                // Managing deployment plans is the only task this page declares.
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
            base.CreateChildControls();

            this.AdditionalHeadContent.Add(new LiteralControl(
                "<style type=\"text/css\">" +
                    "    .PredicateTree { line-height: 18px; }" +
                "</style>"
            ));

            // With no configuration, an empty AndGroupPredicate is used instead, so the root is an
            // empty group and shows the no-predicates message with only an add link.
            PredicateBase predicates = this.CurrentPredicates ?? new AndGroupPredicate();

            var predicateTreeUl = new HtmlGenericControl("ul");
            predicateTreeUl.Attributes["class"] = "PredicateTree";

            // The root gets an empty path, which is how the recursion and the delete helper
            // recognise it.
            predicateTreeUl.Controls.Add(this.BuildPredicateEditTreeRecursive(predicates, string.Empty));

            var divPredicateTree = new HtmlGenericControl("div");
            divPredicateTree.Style.Add("margin-bottom", "10px");
            divPredicateTree.Controls.Add(predicateTreeUl);

            var btnClose = new Button()
            {
                ID = "btnClose",
                CssClass = "buttonMinor",
                Text = "Close"
            };

            this.MainContent.Add(
                new PageHeading { Description = "Predicates can be assigned to Action Groups that can determine at execution time whether the associated group should run. " },
                new H3("Current Predicates"),
                divPredicateTree,
                new ActionButtonContainer(
                    btnClose
                ),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // The click handler writes the configuration into the parent's element whose
                    // id ends in hdnPredicates and replaces the parent's tree markup. It points
                    // the parent's btnPredicates link back here with the same configuration,
                    // closes the dialog iframe named after this window, and returns false so the
                    // button does not post back.
                    w.Write(
                        "$(" +
                            "'#" + btnClose.ClientID + "')" +
                            ".click(" +
                                "function()" +
                                "{ " +
                                    "parent.jQuery('[id$=" + '"' + "hdnPredicates" + '"' + "]').val('" + HttpUtility.HtmlEncode(this.PredicateConfiguration) + "'); " +
                                    "parent.jQuery('[id$=" + '"' + "ctlPredicateTree" + '"' + "]').html('" + this.RenderPredicateTreeControl() + "'); " +
                                    "parent.jQuery('[id$=" + '"' + "btnPredicates" + '"' + "]').prop('href', '" + WUtil.RoutedUrl<Overview>(
                                        "planActionGroupId=" + this.PlanActionGroupId,
                                        "predicateConfiguration=" + HttpUtility.UrlEncode(this.PredicateConfiguration)
                                    ) + "'); " +
                                    "parent.jQuery('iframe[name=" + '"' + "' + window.name + '" + '"' + "]').dialog('close'); " +
                                    "return false;" +
                                "}" +
                            ");"
                    );
                })
            );
        }

        private string RenderPredicateTreeControl()
        {
            // An absent configuration gets a fixed sentence instead of a rendered tree.
            if (this.CurrentPredicates == null)
                return "This action group will always execute when active.";

            var sb = new StringBuilder();
            // The read-only display tree is rendered into a string so it can be injected as HTML
            // into the parent page.
            WUtil.Plans.BuildPredicateDisplayTree(this.CurrentPredicates)
                .RenderControl(new HtmlTextWriter(new System.IO.StringWriter(sb)));

            // The markup is JSON-encoded before it is embedded in the quoted argument of the
            // parent's html call.
            return Privobex.BuildMaster.Util.JavaScript.JsonEncode(sb.ToString(), true);
        }

        private Control BuildPredicateEditTreeRecursive(PredicateBase predicate, string path)
        {
            var listItem = new HtmlGenericControl("li");
            var group = predicate as GroupPredicateBase;

            // emptyRoot holds only for the root path when the group has a null or zero-length
            // child array, which is the case for the default empty AndGroupPredicate.
            bool emptyRoot = group != null && string.IsNullOrEmpty(path) && (group.Predicates == null || group.Predicates.Length == 0);

            // The add link shows for any group, the edit link only for non-group predicates, and
            // the delete link for every node except an empty root. Groups print their text through
            // ToString(false), and leaves through ToString().
            listItem.Add(
                new LiteralControl(
                    emptyRoot ?
                        "There are no predicates for this action group." :
                        group == null ? predicate.ToString() : group.ToString(false)
                ),
                new LiteralControl(" "),
                new ImageTextHyperLink
                {
                    ImageUrl = "/resources/images/icons/smalladdicon.svg",
                    NavigateUrl = WUtil.RoutedUrl<CreateNewPredicate>(
                        "planActionGroupId=" + this.PlanActionGroupId,
                        "path=" + path,
                        "predicateConfiguration=" + HttpUtility.UrlEncode(this.PredicateConfiguration)
                    ),
                    Class = "inlineButton",
                    Visible = group != null
                },
                new LiteralControl(" "),
                new ImageTextHyperLink
                {
                    ImageUrl = "/resources/images/icons/smallediticon.svg",
                    NavigateUrl = WUtil.RoutedUrl<EditPredicate>(
                        "planActionGroupId=" + this.PlanActionGroupId,
                        "path=" + path,
                        "predicateConfiguration=" + HttpUtility.UrlEncode(this.PredicateConfiguration)
                    ),
                    Visible = !emptyRoot && group == null
                },
                new LiteralControl(" "),
                new ImageTextHyperLink
                {
                    ImageUrl = "/resources/images/icons/smalldeleteicon.svg",
                    Visible = !emptyRoot,
                    NavigateUrl = WUtil.RoutedUrl<Overview>(
                        "planActionGroupId=" + this.PlanActionGroupId,
                        "path=" + path,
                        "predicateConfiguration=" + this.DeletePredicateAndEncodeConfiguration(emptyRoot, path)
                    )
                }
            );

            // If predicate is a group, add the group and all child predicates
            if ((group != null) && (group.Predicates != null) && (group.Predicates.Length > 0))
            {
                var ul = new HtmlGenericControl("ul");

                for (int i = 0; i < group.Predicates.Length; i++)
                {
                    // A child's index is appended to its parent's path with a comma separator, so
                    // paths list indexes from the root downward. For example, the second child of
                    // the root's first child is addressed as 0,1.
                    string childPath = Privobex.BuildMaster.Util.ConcatNE(path, ",") + i;
                    var p = group.Predicates[i];
                    // The recursion follows nested groups to any depth, with each call adding its
                    // own li and, for non-empty groups, a nested ul.
                    ul.Controls.Add(this.BuildPredicateEditTreeRecursive(p, childPath));
                }

                listItem.Controls.Add(ul);
            }

            return listItem;
        }

        private string DeletePredicateAndEncodeConfiguration(bool emptyRoot, string path)
        {
            // Deleting the root clears the whole configuration, and the page then falls back to
            // the empty default group. Every other node gets a tree serialized without the node at
            // its path, and this is computed while the page renders, once per node.
            if (emptyRoot || string.IsNullOrEmpty(path))
                return string.Empty;
            else
                return HttpUtility.UrlEncode(
                    Privobex.BuildMaster.Util.Persistence.SerializeToPersistedObjectXml(
                        Privobex.BuildMaster.Util.Predicates.RemoveAt(this.CurrentPredicates, path)
                    )
                );
        }
    }
}
