/*
 * Builds a table listing an application's change controls, optionally narrowed to one release,
 * with each control's per-environment performance status nested beneath it.
 * CreateFullSizeGadgetControl loads and sorts the controls, and hides the whole table when the
 * user lacks the view task or none are found. Otherwise it adds, for each control, a link row
 * followed by a row holding a nested table of ChangeControlPerformance controls, one per
 * environment summary. Each of those shows who performed it, when, and the notes, or else a
 * perform button that is visible only to users allowed to perform it.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeControls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Change Controls", "Displays any change controls required or already performed for the release.", GadgetScope.ApplicationGroup | GadgetScope.Application)]
    public sealed class ChangeControlGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var tbl = new StyledTable()
                .AddHeaderRow()
                .AddHeaderCell("Change Controls");

            // Sorting by name makes the link rows appear in alphabetical order.
            var changeControls = StoredProcs.ChangeControls_GetChangeControls(context.ApplicationId, context.ReleaseNumber, "N")
                .Execute()
                .ChangeControls.OrderBy(c => c.ChangeControl_Name)
                .ToList();

            // The table is returned hidden rather than as null, so the caller still gets a Control
            // that renders nothing when viewing is not permitted or the list is empty.
            if (!WebUserContext.CanPerformTask(SecuredTask.ChangeControl_GetChangeControls, null, context.ApplicationId, null) || changeControls.Count == 0)
            {
                tbl.Visible = false;
                return tbl;
            }

            foreach (var cc in changeControls)
            {
                // The release suffix is visible only when the gadget has no release number,
                // because otherwise every row would repeat the same release. The trailing AddRow
                // leaves an empty row that tbl.AddCell below fills with the nested performance
                // table.
                tbl.AddRow().AddCell(
                    new HyperLink
                    {
                        NavigateUrl = ChangeControlDetailsPage.BuildUrl(cc.Application_Id, cc.ChangeControl_Id),
                        Text = cc.ChangeControl_Name
                    },
                    new WebControl(HtmlTextWriterTag.Em)
                    {
                        Visible = context.ReleaseNumber == null,
                        Controls =
                        {
                            new HtmlEncodedLiteral(" (for Release "),
                            new SecuredLink
                            {
                                Text = cc.Release_Number,
                                NavigateUrl = ReleaseOverviewPage.BuildUrl(cc.Application_Id, cc.Release_Number),
                                Tasks = new [] { SecuredTask.Release_ExecuteUserApproveProcess },
                                ApplicationId = cc.Application_Id
                            },
                            new HtmlEncodedLiteral(")"),
                        }
                    }
                ).AddRow();

                // Zero margin and border let the nested table sit flush inside its parent cell.
                var ccPerfTable = new StyledTable();
                ccPerfTable.Style.Add(HtmlTextWriterStyle.MarginBottom, "0");
                ccPerfTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0");

                foreach (var ccp in StoredProcs.ChangeControlPerformances_GetReleaseSummary(cc.ChangeControl_Id).Execute())
                {
                    // The user may perform if they hold the global perform task, or if the
                    // control's principal is type "U" with their user name, or type "G" naming a
                    // group they belong to.
                    bool userCanPerform = WebUserContext.CanPerformTask(SecuredTask.ChangeControl_PerformChangeControl, null, null, null) ||
                        (cc.PrincipalType_Code == "U" && cc.Principal_Name == WebUserContext.UserInfo.Name) ||
                        (cc.PrincipalType_Code == "G" && WebUserContext.UserInfo.IsMemberOfGroup(cc.Principal_Name));

                    // When the gadget context has no application id, as at group scope, each
                    // control's own application is passed instead, so the perform link still
                    // targets a real application.
                    ccPerfTable.AddRow().AddCell(
                        new ChangeControlPerformance(ccp, userCanPerform, context.ApplicationId ?? cc.Application_Id)
                    );
                    ccPerfTable.LastCell.Style.Add("border-left", "1px solid #8EA9C4");
                    ccPerfTable.LastCell.Style.Add("border-right", "none");
                }

                // The nested table fills the second row's cell, with no padding except a 25px left
                // indent that sets it beneath the control's link.
                tbl.AddCell(ccPerfTable);
                tbl.LastCell.Style.Add(HtmlTextWriterStyle.Padding, "0");
                tbl.LastCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "25px");
            }

            return tbl;
        }

        /// <summary>
        /// Renders one environment's performance of a change control: a status icon and the
        /// environment name, then either the performer, date and notes, or a perform button.
        /// </summary>
        private sealed class ChangeControlPerformance : Control
        {
            private bool userCanPerform;
            private ChangeControlPerformances_ReleaseSummary performance;
            private int applicationId;

            public ChangeControlPerformance(ChangeControlPerformances_ReleaseSummary performance, bool userCanPerform, int applicationId)
            {
                this.performance = performance;
                this.userCanPerform = userCanPerform;
                this.applicationId = applicationId;
            }

            /// <summary>
            /// Only the exact indicator "Y" counts as performed; any other value, including null,
            /// takes the not-performed branch.
            /// </summary>
            private bool WasPerformed
            {
                get { return performance.ChangeControlPerformed_Indicator == "Y"; }
            }

            protected override void CreateChildControls()
            {
                this.Controls.Add(
                    new StatusImg
                    {
                        Status = this.WasPerformed ? StatusType.Complete : StatusType.Available
                    },
                    new LiteralControl(" "),
                    new HtmlEncodedLiteral(this.performance.Environment_Name)
                );

                if (this.WasPerformed)
                {
                    // InnerText HTML-encodes the free-form notes.
                    var notesDiv = new HtmlGenericControl("div")
                    {
                        InnerText = this.performance.Notes_Text
                    };

                    notesDiv.Style.Add(HtmlTextWriterStyle.MarginLeft, "25px");
                    notesDiv.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                    notesDiv.Style.Add(HtmlTextWriterStyle.FontSize, "smaller");

                    // The line break places the indented notes div below the "performed by" status
                    // line.
                    this.Controls.Add(
                        new HtmlGenericControl("em")
                        {
                            InnerText = string.Format(" - performed by {0} on {1}", this.performance.PerformedBy_User_Name, this.performance.Performed_Date)
                        },
                        new LiteralControl("<br />"),
                        notesDiv
                    );
                }
                else
                {
                    // The wrapper is always built but stays hidden when userCanPerform is false,
                    // so only permitted users see the perform button.
                    var actionControl = new WebControl(HtmlTextWriterTag.Span)
                    {
                        Visible = this.userCanPerform
                    };

                    // Floating right pushes the button to the right edge of the status line.
                    actionControl.Style.Add("float", "right");
                    actionControl.Controls.Add(
                        new OpenModalButtonLink
                        {
                            Href = PerformChangeControlPage.BuildUrl(this.applicationId, this.performance.ChangeControl_Id, performance.Environment_Id),
                            InnerText = "Perform in " + this.performance.Environment_Name
                        }
                    );

                    this.Controls.Add(
                        new HtmlGenericControl("em")
                        {
                            InnerText = " - not yet performed"
                        },
                        actionControl
                    );
                }
            }
        }
    }
}
