/*
 * Renders the edit page for one plan action group and hosts the handlers that change it. On
 * PreInit the page loads the group row and its actions into one DataSet. CreateChildControls then
 * builds a details table, a predicates table, a sortable actions table and a delete control, and
 * adds them to the main content along with status boxes. Flags read from the group row (in use,
 * shared, authorized) decide which links and buttons are shown or enabled. Reordering and deleting
 * actions go through static handlers that reload the group, check ExecutePlans for its
 * environment, call a stored procedure and, for links, redirect to a filtered returnUrl.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.HttpHandlers;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Applications.Plans.Predicates;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;


namespace Privobex.BuildMaster.Web.WebApplication.Applications.Plans
{
    [Tag("actions")]
    [Tag("deployment-plans")]
    public sealed class EditActionGroup : LegacyPageBase
    {
        /// <summary>
        /// Holds two tables, "PlanActionGroups_Extended" with the group row and
        /// "PlanActions_Extended" with one row per action; it is filled in PreInit and read in
        /// CreateChildControls.
        /// </summary>
        private DataSet planActionGroup;
        /// <summary>
        /// First row of the group table; EnvironmentId and every flag on the page read from it, so
        /// nothing may touch them before PreInit runs.
        /// </summary>
        private DataRow planRow;

        public EditActionGroup()
        {
            this.Title = "Edit Action Group";
            this.MasterPageFile = "~/Resources/MasterPages/Application.master";
            // Loading in PreInit makes planRow available to the EnvironmentId override and to
            // CreateChildControls later in the page life cycle.
            this.PreInit += (s, e) =>
            {
                this.planActionGroup = 
                    StoredProcs.Plans_GetPlanActionGroup(this.PlanActionGroupId)
                        .ExecuteDataSet("PlanActionGroups_Extended", "PlanActions_Extended");

                // If the id matches no group, Rows[0] throws IndexOutOfRangeException and the page
                // fails here.
                this.planRow = this.planActionGroup.Tables["PlanActionGroups_Extended"].Rows[0];
            };
        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get { return new[] { SecuredTask.ManageExecutionPlans }; }
        }
        /// <summary>
        /// Read from the loaded group row, not from the query string, so it reflects the
        /// environment stored for this group.
        /// </summary>
        protected override int EnvironmentId
        {
            get { return (int)this.planRow["Environment_Id"]; }
        }

        /// <summary>
        /// Re-parsed from the query string on each access; links, AjaxData and the delete handler
        /// all embed this value.
        /// </summary>
        private int PlanActionGroupId
        {
            get { return this.parseQueryStringId("planActionGroupId"); }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var actionsTable = this.planActionGroup.Tables["PlanActions_Extended"];
            
            // A count above 1 means the group is shared by several plans; the name and description
            // then get an "(inherited)" marker unless overrides are referenced.
            bool hasMultipleInstances = (int)this.planRow["Plan_ActionGroup_Count"] > 1;;
            bool overridesReferenced = (string)this.planRow["OverridesReferenced_Indicator"] == "Y";
            bool actionGroupIsActive = (string)this.planRow["Plan_Active_Indicator"] == "Y";
            // Reorder, delete and add controls need both conditions: the group must not be used by
            // an executing promotion ("N"), and the user must hold ExecutePlans in this
            // environment.
            bool controlsAreEnabled = (string)this.planRow["InUse_Indicator"] == "N" &&
                WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlans, this.EnvironmentId);
            // A group is deletable when it is shared or has no actions. For example, a count of 1
            // and 3 actions gives false, so the info box is shown instead of the bare button.
            bool deleteButtonEnabled = hasMultipleInstances || (int)this.planRow["Action_Count"] == 0;

            //
            // Build Header
            //
            var actionGroupDetailTable = new BuildMasterStyledTable();
            actionGroupDetailTable.AddHeaderRow();
            actionGroupDetailTable.AddHeaderCell("Action Group");
            actionGroupDetailTable.ColSpanLastCell(2);

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Name");
            // A null name shows an italic "unnamed" placeholder and never gets the "(inherited)"
            // marker.
            if (this.planRow["ActionGroup_Name"] != DBNull.Value)
                actionGroupDetailTable.AddCell(
                    new HtmlEncodedLiteral(this.planRow["ActionGroup_Name"].ToString()),
                    new LiteralControl((hasMultipleInstances && !overridesReferenced) ? "&nbsp;<i>(inherited)</i>" : "")
                );
            else
                actionGroupDetailTable.AddCell(
                    new LiteralControl("<i>unnamed</i>")
                );

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Description");
            actionGroupDetailTable.AddCell(
                new HtmlEncodedLiteral(this.planRow["ActionGroup_Description"].ToString()),
                new LiteralControl((hasMultipleInstances && !overridesReferenced) ? "&nbsp;<i>(inherited)</i>" : "")
            );

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Environment");
            actionGroupDetailTable.AddCell(
                new HtmlEncodedLiteral(this.planRow["Environment_Name"].ToString())
            );

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Deployable");
            if (this.planRow["Deployable_Name"] != DBNull.Value)
                actionGroupDetailTable.AddCell(
                    new HtmlEncodedLiteral(this.planRow["Deployable_Name"].ToString())
                );
            else
                actionGroupDetailTable.AddCell(
                    new LiteralControl("<i>(all deployables)</i>")
                );

            // The Instances row only appears for shared groups, where it shows the same count that
            // set hasMultipleInstances.
            if (hasMultipleInstances)
            {
                actionGroupDetailTable.AddRow();
                actionGroupDetailTable.AddCell("Instances");
                actionGroupDetailTable.AddCell(this.planRow["Plan_ActionGroup_Count"].ToString());
            }

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Created");
            actionGroupDetailTable.AddCell(new HtmlEncodedLiteral(
                string.Format("{0:d} by {1}", this.planRow["Plan_CreatedOn_Date"], this.planRow["Plan_CreatedBy_User_Name"])
            ));

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell("Modified");
            actionGroupDetailTable.AddCell(new HtmlEncodedLiteral(
                string.Format("{0:d} by {1}", this.planRow["Plan_ModifiedOn_Date"], this.planRow["Plan_ModifiedBy_User_Name"])
            ));

            actionGroupDetailTable.AddRow();
            actionGroupDetailTable.AddCell(
                new HyperLinkButton
                {
                    NavigateUrl = WUtil.RoutedUrl<ActionGroupProperties>("planActionGroupId=" + this.PlanActionGroupId),
                    Text = "Edit Details"
                }
            );
            actionGroupDetailTable.ColSpanLastCell(2);
            actionGroupDetailTable.PadLastCell();

            //
            // Build Predicate Table
            //
            var predicateTable = new BuildMasterStyledTable();
            predicateTable.AddHeaderRow();
            predicateTable.AddHeaderCell("Predicates");

            // Predicate_Configuration holds persisted XML that is deserialized into a group
            // predicate and drawn as a tree; a null column skips this entirely.
            if (!this.planRow["Predicate_Configuration"].Equals(DBNull.Value))
            {
                var groupPredicate = (GroupPredicateBase)Privobex.BuildMaster.Util.Persistence.DeserializeFromPersistedObjectXml((string)this.planRow["Predicate_Configuration"]);
                predicateTable.AddRow().AddCell(WUtil.Plans.BuildPredicateDisplayTree(groupPredicate)).PadLastCell();
            }
            // Only the header row remains when no predicate row was added, so the placeholder
            // message takes its place.
            if (predicateTable.Rows.Count == 1)
                predicateTable.AddRow().AddCell("There are no predicates for this action group.");

            // The Edit Predicates button needs ExecutePlans in this environment but ignores
            // whether the group is in use.
            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlans, (int)this.planRow["Environment_Id"]))
            {
                predicateTable.AddRow().AddCell(
                    new HyperLinkButton
                    {
                        HyperLinkType = HyperLinkButton.HyperLinkTypes.Button,
                        NavigateUrl = WUtil.RoutedUrl<Predicates.Overview>("planActionGroupId=" + this.PlanActionGroupId),
                        Text = "Edit Predicates",
                    }
                ).PadLastCell();
            }

            //
            // Build Actions Table
            //
            var actionTable = new SortableStyledTable();
            actionTable.AddHeaderRow();
            actionTable.AddHeaderCell("Action");
            actionTable.AddHeaderCell(" "); // edit and other buttons column

            // Actions are listed in the order the stored procedure returns them, and the up/down
            // links rely on that order to find neighbours.
            foreach (DataRow actionRow in actionsTable.Rows)
            {
                bool actionIsActive = (string)actionRow["Active_Indicator"] == "Y";

                // this function returns the action sequence of the action ``offset`` from the passed row.
                Func<DataRow, int, int> getReferencedSeq = (dr, offset) =>
                {
                    // Neighbour lookup is by position in the DataTable, not by sequence value.
                    // With rows of sequence 1, 2, 3, offset -1 on the first row is out of range,
                    // so it returns its own sequence 1 and the move swaps the action with itself.
                    var referencedRowIndex = dr.Table.Rows.IndexOf(dr) + offset;
                    if (referencedRowIndex < 0 || referencedRowIndex > dr.Table.Rows.Count - 1)
                        return (int)dr["Action_Sequence"];
                    else
                        return (int)dr.Table.Rows[referencedRowIndex]["Action_Sequence"];
                };

                // build the "action" cell, which contains the name/description of the action.
                actionTable.AddRow().AddCell(new LiteralControl(
                    "<span " + (actionIsActive ? "" : "style=\"text-decoration: line-through;\"") + ">"),
                    new HtmlEncodedLiteral(actionRow["Action_Description"].ToString()),
                    new LiteralControl("</span>"));
                
                // build the "action buttons" cell, which contains edit/delete/shift up/shift down buttons
                actionTable.AddCell(
                    new ImageTextHyperLink { 
                        ImageUrl = "~/Resources/Images/Icons/edit.png",
                        AlternateText = "Edit",
                        NavigateUrl = string.Format("EditAction.aspx?planActionGroupId={0}&actionSeq={1}",
                            this.PlanActionGroupId, actionRow["Action_Sequence"])
                        },
                    new LiteralControl(" "),
                    new LiteralControl("<noscript>"),
                    new ImageTextHyperLink {
                        ImageUrl = "~/Resources/Images/Icons/arrow-up.png",
                        AlternateText = "Move Action Up",
                        NavigateUrl = WUtil.CreateDelegate(MoveActionThenRedirect) + "&planActionGroupId=" + this.PlanActionGroupId + "&environmentId="
                            + this.EnvironmentId + "&id=" + actionRow["Action_Sequence"] + "&swappedId=" + getReferencedSeq(actionRow, -1)
                            + "&returnUrl=" + HttpUtility.UrlEncode(this.Request.RawUrl),
                        Visible = controlsAreEnabled
                    }, 
                    new LiteralControl(" "), 
                    new ImageTextHyperLink { 
                        ImageUrl = "~/Resources/Images/Icons/arrow-down.png",
                        AlternateText = "Move Action Down",
                        NavigateUrl = WUtil.CreateDelegate(MoveActionThenRedirect) + "&planActionGroupId=" + this.PlanActionGroupId + "&environmentId="
                            + this.EnvironmentId + "&id=" + actionRow["Action_Sequence"] + "&swappedId=" + getReferencedSeq(actionRow, 1)
                            + "&returnUrl=" + HttpUtility.UrlEncode(this.Request.RawUrl),
                        Visible = controlsAreEnabled
                    },
                    new LiteralControl(" "),
                    new LiteralControl("</noscript>"),
                    new ImageTextHyperLink
                    {
                        ImageUrl = "~/Resources/Images/Icons/delete.png",
                        AlternateText = "Delete Action",
                        NavigateUrl = DelegateHandler.Create(DeleteAction) 
                            + "?planActionGroupId=" + this.PlanActionGroupId 
                            + "&actSeq=" + actionRow["Action_Sequence"] 
                            + "&returnUrl=" + HttpUtility.UrlEncode(this.Request.RawUrl),
                        Visible = controlsAreEnabled,
                        OnClientClick = "return confirm('Are you sure you want to delete this action?');"
                    }
                );
            }

            // no actions found, so  show message instead of a table of actions
            if (actionsTable.Rows.Count == 0)
            {
                // Without this row, the actions table would hold only its header and the Add New
                // Action row.
                actionTable.AddRow().AddCell(new LiteralControl("No actions have been created for this Action Group yet."));
                // Spans three columns even though the header defines two.
                actionTable.LastCell.ColumnSpan = 3;
            }

            // add action link under the action list (or message)
            actionTable.AddRow()
                .AddCell(new HyperLinkButton
                    {
                        Text = "Add New Action",
                        NavigateUrl = "CreateNewAction.aspx?planActionGroupId=" + this.PlanActionGroupId, 
                        Enabled = controlsAreEnabled
                    })
                    .PadLastCell()
                    .ColSpanLastCell(3);

            // setup ajax for sortable lists
            actionTable.Set(t =>
            {
                // Drag-and-drop reordering posts to MoveAction; AjaxData passes the group id that
                // MoveAction reads from the request.
                t.MakeSortableDelegate = MoveAction;
                t.AjaxData = "planActionGroupId:" + PlanActionGroupId;
                // Keeps the final Add New Action row out of the sortable set, since it is not an
                // action.
                t.ExcludeLastRow = true;
            });

            //
            // Build Delete Table
            //
            var deleteButton = new Button
            {
                CssClass = "button",
                Text = "Delete Action Group",
                Enabled = controlsAreEnabled && deleteButtonEnabled
            };
            // The handler checks again the same conditions that decide the button's Enabled
            // state before deleting.
            deleteButton.Click += (s, e) =>
            {
                // A SecurityException here stops the stored procedure call, so a forged postback
                // against a disabled button deletes nothing.
                if (!(controlsAreEnabled && deleteButtonEnabled))
                    throw new System.Security.SecurityException();
                StoredProcs.Plans_DeletePlanActionGroup(this.PlanActionGroupId).ExecuteNonQuery();
                // Leaves the page because the group it displays no longer exists.
                this.Response.Redirect("Overview.aspx?environmentId=" + this.EnvironmentId);
            };

            // Explains the delete rule and contains the button; because it is added only when
            // deleteButtonEnabled is false, its Visible setting is true whenever it appears.
            var deleteTable = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Information,
                Visible = !deleteButtonEnabled,
                Controls = {
                    new LiteralControl("<p>"),
                    new HtmlEncodedLiteral("An Action Group may only be deleted if it is shared or does not contain any actions."),
                    new LiteralControl("<p>"),
                    deleteButton
                }
            };

            //
            // Build up the page
            //
            this.MainContent.Add(
                new PageHeading { Title = this.Title },
                actionGroupDetailTable,
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls = { new HtmlEncodedLiteral("This Action Group is inactive; these actions will not be executed unless this group is reactivated.") },
                    Visible = !actionGroupIsActive
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Information,
                    Controls = { 
                        new LiteralControl("<h2>Execution in Progress</h2>"),
                        new LiteralControl("<p>This action group is used in a currently-executing build promotion and therefore may not be modified.</p>")
                    },
                    Visible = (string)this.planRow["InUse_Indicator"] == "Y"
                },
                predicateTable,
                actionTable
            );

            // When the group is deletable, the button is added on its own, which also takes it out
            // of the info box's controls; otherwise the info box carries the button, which is then
            // disabled.
            if (deleteButtonEnabled)
                this.MainContent.Add(deleteButton);
            else
                this.MainContent.Add(deleteTable);
        }


        [WriteExceptionsAsText, SecuredTaskRequired(SecuredTask.ExecutePlans)]
        private static void MoveAction(HttpContext ctx)
        {
            // Parsed before the try block so the error message in the catch can quote args.Id,
            // args.SwappedId and args.Index.
            var args = SortableStyledTableArgs.Parse(ctx);

            try
            {
                // The environment is taken from the stored group, so authorization cannot be
                // steered by an environmentId in the request.
                var planRow = StoredProcs.Plans_GetPlanActionGroup(Int32.Parse(ctx.Request["planActionGroupId"])).ExecuteDataRow();
                if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlans, (int)planRow["Environment_Id"]))
                    throw new System.Security.SecurityException();
                // Swaps the sequence of action args.Id with args.SwappedId inside the group; equal
                // values, as produced at the list ends, ask for a swap with itself.
                StoredProcs.Plans_ResequenceAction(
                    Int32.Parse(ctx.Request["planActionGroupId"]),
                    Int32.Parse(args.Id),
                    Int32.Parse(args.SwappedId)
                ).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Every failure, including the SecurityException above and parse errors, is
                // rethrown as a plain Exception with the ids in its message and the original as
                // inner exception.
                throw new Exception(string.Format("An unexpected error occurred while trying to resequence {0} to {1} (in slot {2}): {3}.",
                    args.Id, args.SwappedId, args.Index, ex.Message), ex);
            }
        }

        [WriteExceptionsAsText, SecuredTaskRequired(SecuredTask.ExecutePlans)]
        private static void MoveActionThenRedirect(HttpContext ctx)
        {
            // Used by the noscript up/down links, which put id and swappedId in the query string;
            // after the move, the browser goes back to the page it came from.
            EditActionGroup.MoveAction(ctx);
            ctx.Response.Redirect(EditActionGroup.GetLocalReturnUrl(ctx));
        }

        /// <summary>
        /// Returns returnUrl only if it starts with a single '/'. Values such as "//host" or
        /// "/\host", which browsers treat as pointing to another host, and values with control
        /// characters fall back to the application root. For example, "/Plans/Edit.aspx" is kept
        /// but "//other/x" gives "~/" resolved to an absolute path.
        /// </summary>
        private static string GetLocalReturnUrl(HttpContext ctx)
        {
            var returnUrl = ctx.Request.QueryString["returnUrl"];
            // The length test lets a bare "/" through, since there is no second character to
            // check.
            if (!string.IsNullOrEmpty(returnUrl)
                && returnUrl[0] == '/'
                && (returnUrl.Length == 1 || (returnUrl[1] != '/' && returnUrl[1] != '\\'))
                && !returnUrl.Any(char.IsControl))
                return returnUrl;

            return VirtualPathUtility.ToAbsolute("~/");
        }

        /// <summary>
        /// Reached from the delete icon link; the confirm() prompt runs only on the client, so this
        /// handler repeats the environment permission check itself.
        /// </summary>
        private static void DeleteAction(HttpContext ctx)
        {
            // Authorization is checked against the environment stored for the group, not any value
            // from the request.
            var planRow = StoredProcs.Plans_GetPlanActionGroup(Int32.Parse(ctx.Request.QueryString["planActionGroupId"])).ExecuteDataRow();
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutePlans, (int)planRow["Environment_Id"]))
                throw new System.Security.SecurityException();

            // The action to delete is named by group id plus "actSeq", the sequence written into
            // the link when the page was built.
            StoredProcs.Plans_DeleteAction(
                Int32.Parse(ctx.Request.QueryString["planActionGroupId"]),
                 Int32.Parse(ctx.Request.QueryString["actSeq"])
            ).ExecuteNonQuery();
            // Sends the user back through the same returnUrl filter used after a move.
            ctx.Response.Redirect(EditActionGroup.GetLocalReturnUrl(ctx));
        }
    }
}
