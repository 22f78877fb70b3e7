/*
 * Renders the release-notes gadget as a three-column table. It has a header naming Release or
 * Build notes, one row per note returned by Releases_GetReleaseNotes, a placeholder row when there
 * are none, and an add link for authorized users. Each note row shows its sequence number, an HTML
 * block with author, text and dates, and edit and delete buttons. Edit and add both route to the
 * EditNote page, while delete calls Releases_DeleteReleaseNote directly with the row's own keys.
 * Whether the context carries a build number decides the wording throughout.
 */
using System;
using System.Data;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleControls;
using Consts = Privobex.BuildMaster.Web.Controls.Consts;
using ISDB = Privobex.BuildMaster.Data.StoredProcs;
using Util = Privobex.BuildMaster.Util;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Release Notes", "Displays the release notes for an application.", GadgetScope.Release)]
    public sealed class ReleaseNotesGadget : GadgetBase
    {
        /// <summary>
        /// Returns Build when the context has a build number and Release when it is null or empty;
        /// the header and the add link both call it so their wording agrees.
        /// </summary>
        public static string GetLevelName(GadgetContext context)
        {
            return string.IsNullOrEmpty(context.BuildNumber) ? "Release" : "Build";
        }
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var t = new BuildMasterStyledTable();
            // The header spans all three columns that every note row fills.
            t.AddHeaderRow()
                .AddHeaderCell(new HtmlEncodedLiteral(GetLevelName(context) + " Notes")).ColSpanLastCell(3);

            foreach (DataRow row in Data.StoredProcs.Releases_GetReleaseNotes(context.ApplicationId, context.ReleaseNumber, context.BuildNumber, null).ExecuteDataTable().Rows)
            {
                var r = t.AddRow();
                // The delete lambda below captures this row, so each delete button removes the
                // note it was rendered with.
                var note = row;
                // The middle cell is assembled from raw LiteralControl markup, so the user names,
                // environment name and note text are HTML-encoded before insertion, and the edited
                // span is shown only when ModifiedOn_Date differs from CreatedOn_Date.
                r.AddCell("#" + note["ReleaseNote_Sequence"].ToString())
                    .AddCell(
                        new LiteralControl("<div>"),
                        new LiteralControl("<b>" + WUtil.HtmlEncode(note["CreatedBy_User_Name"]) + Util.ConcatN(" (Build ", note["Build_Number"], System.Web.HttpUtility.HtmlEncode(Util.ConcatN(", ", note["Environment_Name"])), ")") + "</b>: "),
                        new HtmlEncodedLiteral(note["Notes_Text"].ToString()),
                        new LiteralControl("</div><div style=\"font-size:80%;font-style:italic;\">"),
                        new LiteralControl("Added " + note["CreatedOn_Date"].ToString()),
                        new LiteralControl
                        {
                            Text = " (edited " + note["ModifiedOn_Date"].ToString() + " by " + WUtil.HtmlEncode(note["ModifiedBy_User_Name"]) + ")",
                            Visible = !object.Equals(note["CreatedOn_Date"], note["ModifiedOn_Date"])
                        },
                        new LiteralControl("</div>")
                    )
                    .AddCell(
                        new ActionButtonContainer(
                            new SmallEditButton
                            {
                                NavigateUrl = WUtil.RoutedUrl<EditNote>(context.ApplicationId.Value, "releaseNumber=" + context.ReleaseNumber, "seq=" + note["ReleaseNote_Sequence"]),
                                AlternateText = "Edit Note",
                                Tasks = new[] { SecuredTask.Release_EditReleaseNote }
                            },
                            new SmallDeleteConfirmationButton
                            {
                                ModalTitle = "Delete Release Note",
                                ButtonText = "Delete Note",
                                DeleteDelegate = () => ISDB.Releases_DeleteReleaseNote(int.Parse(note["Application_Id"].ToString()), note["Release_Number"].ToString(), int.Parse(note["ReleaseNote_Sequence"].ToString())).Execute(),
                                WarningHtml = "Are you sure you want to delete this note?<br /><br />This action cannot be undone.",
                                Task = SecuredTask.Release_DeleteReleaseNote
                            }
                        )
                    )
                    .SetCellWidths(35, System.Web.UI.WebControls.Unit.Empty, 60);
            }

            // The header row is always present, so a count of 1 means the query returned no notes.
            if (t.Rows.Count == 1)
                t.AddRow().AddCell("No notes have been added.").ColSpanLastCell(3);

            // Edit and delete buttons carry their own task requirements; the add link is simply
            // left out when the user lacks Release_AddReleaseNote.
            if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.Release_AddReleaseNote))
            {
                // Unlike the edit button's URL, this link carries no seq value.
                t.AddRow().AddCell(new HyperLinkButton
                {
                    NavigateUrl = WUtil.RoutedUrl<EditNote>(context.ApplicationId.Value, "releaseNumber=" + context.ReleaseNumber + Util.ConcatNE("&buildNumber=", context.BuildNumber) + Util.ConcatNE("&environmentId=", 0)),
                    Text = "Add " + GetLevelName(context) + " Note",
                    HyperLinkType = HyperLinkButton.HyperLinkTypes.FakeLink
                }).ColSpanLastCell(3);
            }

            return t;
        }
    }
}
