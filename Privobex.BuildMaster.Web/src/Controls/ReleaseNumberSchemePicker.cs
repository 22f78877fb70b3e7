/*
 * Offers three radio buttons, one per release number scheme, each in a table row with a title and
 * a description. All three share one group name, so only one can be checked at a time.
 * SelectedReleaseNumberScheme reads the scheme back from whichever button is checked. Its setter
 * builds the child controls first, so it can be called before they exist.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class ReleaseNumberSchemePicker : CompositeControl
    {
        private RadioButton ctlMajorMinor;
        private RadioButton ctlMajorMinorRevision;
        private RadioButton ctlDateBased;

        /// <summary>
        /// Maps the checked button to its ReleaseNumberSchemes value.
        /// </summary>
        public string SelectedReleaseNumberScheme
        {
            get
            {
                if (ctlMajorMinor.Checked)
                    return ReleaseNumberSchemes.MajorMinor;
                if (ctlMajorMinorRevision.Checked)
                    return ReleaseNumberSchemes.MajorMinorRevision;
                // Falls through to DateBased whenever neither of the first two buttons is checked,
                // including when none is, for example after the setter was given a value that
                // matches no scheme.
                return ReleaseNumberSchemes.DateBased;
            }
            set
            {
                // A value equal to none of the three schemes leaves every button unchecked.
                this.EnsureChildControls();
                ctlMajorMinor.Checked = value == ReleaseNumberSchemes.MajorMinor;
                ctlMajorMinorRevision.Checked = value == ReleaseNumberSchemes.MajorMinorRevision;
                ctlDateBased.Checked = value == ReleaseNumberSchemes.DateBased;
            }
        }

        protected override void CreateChildControls()
        {
            // Major.Minor starts checked, so it is the value read back unless something changes
            // it.
            this.ctlMajorMinor = new RadioButton { Checked = true, GroupName = "ReleaseNumberSchemePicker" };
            this.ctlMajorMinorRevision = new RadioButton { GroupName = "ReleaseNumberSchemePicker" };
            this.ctlDateBased = new RadioButton { GroupName = "ReleaseNumberSchemePicker" };

            // Each row puts its radio button in the first cell, and its H3 title and subH3
            // description in the second.
            this.Controls.Add(
                new HtmlTable
                {
                    Border = 0,
                    CellSpacing = 0,
                    CellPadding = 3,
                    Rows =
                    {
                        RadioButtonItem(ctlMajorMinor, "Major.Minor (Recommended)", "Most software uses this scheme. Example Release Numbers include 1.0, 2.01, 3.0A, etc."),
                        RadioButtonItem(ctlMajorMinorRevision, "Major.Minor.Revision", "This scheme is ideal for applications that track specific revisions. Examples: 1.0.0, 1.2.10, 1.2.1A"),
                        RadioButtonItem(ctlDateBased, "Numeric/Date-based", "Release Numbers consist only of integers, and are either sequential or based on a target date. Examples: 11, " + DateTime.Now.ToString("yyyMMdd") + ", 8482.")
                    }
                }
            );
        }

        /// <summary>
        /// Builds one row; the caller's button is placed in the row itself, so it renders inside
        /// the table.
        /// </summary>
        private static HtmlTableRow RadioButtonItem(RadioButton radioButton, string title, string description)
        {
            return new HtmlTableRow
            {
                Cells =
                {
                    new HtmlTableCell
                    {
                        Controls = 
                        {
                            radioButton
                        }
                    },
                    new HtmlTableCell
                    {
                        Controls =
                        {
                            new H3(title),
                            new Div(description) { Class = "subH3" }
                        }
                    }
                }
            };
        }
    }
}
