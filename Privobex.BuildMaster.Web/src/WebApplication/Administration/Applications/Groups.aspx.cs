/*
 * Builds the admin page that lists application groups in a three-column table: the group name,
 * links to its member applications, and edit, delete and recipe buttons. CreateChildControls reads
 * every group, then calls GetApplicationsInGroup once per group to build that row's links. The
 * length of the returned array also decides whether the delete warning says the applications will
 * become ungrouped. A button below the table opens the group editor with no id, which is the way
 * to create a new group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Administration.Applications
{
    [Tag("application-groups")]
    public sealed class Groups : LegacyPageBase
    {
        public Groups()
        {
            this.MasterPageFile = "~/Resources/MasterPages/Blank.master";
            this.Title = "Manage Application Groups";
        }

        protected override ResourceVersion TargetClientScriptVersion
        {
            get
            {
                return PrivobexLibCR.Versions.jq161;
            }
        }

        /// <summary>
        /// Declares ApplicationGroupsManage as the only task this page performs; the base page
        /// consumes this array.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new[] { SecuredTask.ApplicationGroupsManage };
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The ApplicationGroup_Id and ApplicationGroup_Name columns of this table are read for
            // every row below.
            var groups = StoredProcs.ApplicationGroups_GetApplicationGroups().ExecuteDataTable();

            // The third heading is a single space, so the action column has no visible title;
            // every row must add exactly three cells to line up, which is also why the empty
            // message spans 3.
            var table = new BuildMasterStyledTable().AddHeaderRow().AddHeaderCell("Name").AddHeaderCell("Applications").AddHeaderCell(" ");

            // When there are no groups, a single message row spanning all three columns is shown
            // instead.
            if (groups.Rows.Count > 0)
            {
                // The delete lambda captures group; since C# 5 each foreach iteration gets its own
                // variable, so each button deletes its own row's id and not the last one.
                foreach (var group in groups.Rows.Cast<DataRow>())
                {
                    // Each call reloads the full application list, so the page runs one query per
                    // group.
                    var apps = GetApplicationsInGroup((int)group["ApplicationGroup_Id"]);

                    // WidthLastCell(80) applies to the action-button cell because it is the last
                    // cell added to the row.
                    table.AddRow()
                        .AddCell(group["ApplicationGroup_Name"].ToString())
                        .AddCell(apps)
                        .AddCell(
                                new ActionButtonContainer(
                                    new SmallEditButton { Href = Pages.Administration.Applications.EditGroupPage.BuildUrl((int)group["ApplicationGroup_Id"]) },
                                    new SmallDeleteConfirmationButton 
                                    {
                                        DeleteDelegate = () => { StoredProcs.ApplicationGroups_DeleteApplicationGroup((int)group["ApplicationGroup_Id"]).Execute(); },
                                        ModalTitle = "Delete Application Group",
                                        ButtonText = "Delete Group",
                                        WarningText = "Are you sure you want to delete the \"" + group["ApplicationGroup_Name"] + "\" application group?" + (apps.Length > 0 ? " The applications in this group will become ungrouped." : "")
                                    },
                                    new RecipePickerButton(Privobex.BuildMaster.Extensibility.Recipes.RecipeScopes.ApplicationGroup)
                                    {
                                        DisplayType = RecipePickerButton.DisplayTypes.Image,
                                        RecipePropertyInfo = new RecipePropertyInfo
                                        {
                                            ApplicationGroupId = (int)group["ApplicationGroup_Id"]
                                        }
                                    }
                                )
                            )
                            .WidthLastCell(80);
                }
            }
            else
            {
                // The message is passed through HtmlEncodedLiteral, so its text is shown as
                // written rather than read as markup.
                table.AddRow().AddCell(new HtmlEncodedLiteral("There are no Application Groups to display.")).ColSpanLastCell(3);
            }

            // The heading, the table and the create button are added in that order, which is the
            // order they render.
            MainContent.Add(new PageHeading { Title = this.Title, Description = "Application Groups allow for organization of Applications and an additional level of scoping for security privileges." },
                table,
                new ActionButtonContainer(
                    new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink()
                    {
                        Href = Pages.Administration.Applications.EditGroupPage.BuildUrl(),
                        InnerText = "Create New Application Group"
                    }));
        }

        /// <summary>
        /// Returns a link for each application in the group, separated by ", ". An empty group
        /// returns an empty array.
        /// </summary>
        private static Control[] GetApplicationsInGroup(int groupId)
        {
            // The list alternates link and separator; for applications A and B in the group it
            // grows to A, ", ", B, ", " and is trimmed to A, ", ", B.
            var controls = new List<Control>();
            // Passing null loads every application, and the group filter is applied in memory
            // below.
            var apps = StoredProcs.Applications_GetApplications(null).ExecuteDataTable();

            foreach (var app in apps.Rows.Cast<DataRow>())
            {
                // object.Equals compares the boxed column value with the boxed int, so a DBNull
                // group id (an ungrouped application) never matches.
                if (object.Equals(app["ApplicationGroup_Id"], groupId))
                {
                    // The ApplicationId is set alongside the ApplicationView task, so the link is
                    // tied to that specific application.
                    controls.Add(
                        new SecuredLink()
                        {
                            Text = app["Application_Name"].ToString(),
                            NavigateUrl = "/Applications/" + app["Application_Id"].ToString() + "/Overview.aspx",
                            ApplicationId = (int)app["Application_Id"],
                            Tasks = new[] { SecuredTask.ApplicationView }
                        }
                    );
                    // A separator follows every link, and the trailing one is dropped after the
                    // loop.
                    controls.Add(new LiteralControl(", "));
                }
            }

            // Removes only the final separator; the check stops RemoveAt(-1) from being called on
            // an empty list.
            if (controls.Count > 0)
                controls.RemoveAt(controls.Count - 1);

            // An empty array still gives an empty cell, and its Length of 0 drops the ungrouping
            // sentence from the delete warning.
            return controls.ToArray();
        }
    }
}
