/*
 * Lets the user pick one of three build number schemes with radio buttons that share one group
 * name. Each button sits in a table row with a title and a description. The
 * SelectedBuildNumberScheme property maps each button to a BuildNumberSchemes constant for reading
 * and writing. The buttons exist only after CreateChildControls has run.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class BuildNumberSchemePicker : CompositeControl
    {
        private RadioButton chkBuildNumber_Seq;
        private RadioButton chkBuildNumber_DateTime;
        private RadioButton chkBuildNumber_Unique;

        public string SelectedBuildNumberScheme
        {
            get
            {
                // Sequential is tested before DateTimeBased. Any state with neither of them
                // checked reads back as Unique, including after an unrecognized value was set.
                if (this.chkBuildNumber_Seq.Checked)
                    return BuildNumberSchemes.Sequential;
                else if (this.chkBuildNumber_DateTime.Checked)
                    return BuildNumberSchemes.DateTimeBased;
                else
                    return BuildNumberSchemes.Unique;
            }
            set
            {
                // The radio button fields stay null until the child controls are created, so this
                // call must come before they are touched.
                this.EnsureChildControls();
                // Each button is set on its own, so a value that matches none of the three
                // constants leaves every button unchecked.
                this.chkBuildNumber_Seq.Checked = value == BuildNumberSchemes.Sequential;
                this.chkBuildNumber_DateTime.Checked = value == BuildNumberSchemes.DateTimeBased;
                this.chkBuildNumber_Unique.Checked = value == BuildNumberSchemes.Unique;
            }
        }

        protected override void CreateChildControls()
        {
            // Sequential starts checked, so a fresh picker reports the recommended scheme. The
            // shared GroupName lets the browser keep only one of the three selected.
            this.chkBuildNumber_Seq = new RadioButton { Checked = true, GroupName = "BuildNumberSchemePicker" };
            this.chkBuildNumber_DateTime = new RadioButton { GroupName = "BuildNumberSchemePicker" };
            this.chkBuildNumber_Unique = new RadioButton { GroupName = "BuildNumberSchemePicker" };

            // The Date-based description includes an example number. It is built from the server's
            // current date at the moment the child controls are created: the date as yyMMdd,
            // followed by 001.
            this.Controls.Add(
                new HtmlTable
                {
                    Border = 0,
                    CellSpacing = 0,
                    CellPadding = 3,
                    Rows =
                    {
                        RadioButtonItem(
                            this.chkBuildNumber_Seq,
                            "Sequential (Recommended)",
                            "Build Numbers within a release start at 1, increment by 1, and reset to 1 after a release is deployed."
                        ),
                        RadioButtonItem(
                            this.chkBuildNumber_DateTime,
                            "Date-based",
                            "Build Numbers are based on the date they are created. For example, " + DateTime.Now.ToString("yyMMdd") + "001 would be generated for " + DateTime.Now.ToString("yy-MM-dd") + ", and the 3 rightmost "
                                + "digits would increment by 1."
                        ),
                        RadioButtonItem(
                            this.chkBuildNumber_Unique,
                            "Application Unique",
                            "Build Numbers within an application start at 1 and increment by 1 regardless of the number of builds or releases for that application."
                        )
                    }
                }
            );
        }

        /// <summary>
        /// Builds one row: the radio button goes in the first cell, and the second cell holds the
        /// title as an H3 above the description in a subH3 div.
        /// </summary>
        private static HtmlTableRow RadioButtonItem(RadioButton radioButton, string title, string description)
        {
            return new HtmlTableRow
            {
                Cells =
                {
                    new HtmlTableCell { Controls = { radioButton } },
                    new HtmlTableCell { Controls = { new H3 (title) { IsIdRequired = false }, new Div (description) { Class = "subH3", IsIdRequired = false } } }
                }
            };
        }
    }
}
