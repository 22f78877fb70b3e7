/*
 * Writes an HTML summary of one release from a DataRow and picks the content by
 * ReleaseStatus_Name. An Active release shows its target date, latest build and promotion state,
 * approval to the next environment and a cancel link. Deployed and Cancelled releases show a
 * heading and a link to the release notes. Any other status leaves only the empty outer div. One
 * helper HTML-encodes column text; the other URL-encodes and then HTML-encodes values used in
 * hrefs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Xml.Serialization;
using System.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ReleaseOverview : WebControl
    {
        private DataRow _ReleaseRow;
        public DataRow ReleaseRow
        {
            get
            {
                return _ReleaseRow;
            }
            set
            {
                _ReleaseRow = value;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The row must be set before render; a missing row throws instead of writing partial
            // HTML.
            if (ReleaseRow == null)
                throw new ArgumentNullException("ReleaseRow");
            DataRow row = ReleaseRow;
            writer.Write("<div style=\"margin:10px 0px;\">");
            // The cast requires ReleaseStatus_Name to be a string; a DBNull in that column throws.
            if ((string)row["ReleaseStatus_Name"] == "Active")
            {
                writer.Write("<h3>{0}, ", Encode("Release_Number"));
                if (Convert.IsDBNull(row["Target_Date"]))
                    writer.Write("No Target Date");
                else
                    writer.Write("Target {0:d}", row["Target_Date"]);
                writer.Write("</h3>");
                // Three cases are checked in order: no build at all, a build that is not yet
                // promoted, and a promoted build with its date and environment.
                if (Convert.IsDBNull(row["Latest_Build_Number"]))
                {
                    writer.Write("No active builds<br />");
                }
                else if (Convert.IsDBNull(row["Latest_Promoted_Date"]))
                {
                    writer.Write("Lastest Build (#{0}) not yet promoted<br />", Encode("Latest_Build_Number"));
                }
                else
                {
                    writer.Write("Lastest Build (#{0}) on {1:d} in {2}<br />", Encode("Latest_Build_Number"),
                      row["Latest_Promoted_Date"], Encode("Latest_Environment_Name"));
                }
                // An indicator of X skips the approval line. N shows "Awaiting Approval", and any
                // other value shows "Approved".
                if (!row["NextLatest_IsApproved_Indicator"].Equals("X"))
                    if (row["NextLatest_IsApproved_Indicator"].Equals("N"))
                    {
                        writer.Write("Awaiting Approval to {0}<br />", Encode("NextLatest_Environment_Name"));
                    }
                    else
                    {
                        writer.Write("Approved to {0}<br />", Encode("NextLatest_Environment_Name"));
                    }
                // The release number sits in a query string inside an attribute, so it is
                // URL-encoded and then HTML-encoded.
                writer.Write("<a href=\"CancelRelease.aspx?releaseNumber={0}\">[cancel release]</a>", UrlEncode("Release_Number"));
            }
            else if ((string)row["ReleaseStatus_Name"] == "Deployed")
            {
                writer.Write(
                  "<div class=\"inline\"><h3>{0} (Build {1}), Deployed {2:d}</h3> <a href=\"ReleaseNotes.aspx?releaseNumber={3}\" target=\"_blank\">[view release notes]</a></div>",
                  Encode("Release_Number"), Encode("Furthest_Build_Number"), row["Furthest_Promoted_Date"], UrlEncode("Release_Number")
                );
            }
            else if ((string)row["ReleaseStatus_Name"] == "Cancelled")
            {
                writer.Write("<div class=\"inline\"><h3>{0}, Cancelled</h3> <a href=\"ReleaseNotes.aspx?releaseNumber={1}\" target=\"_blank\">[view release notes]</a></div>",
                  Encode("Release_Number"), UrlEncode("Release_Number"));
            }
            writer.Write("</div>");
        }
        private string Encode(string columnName)
        {
            // ToString turns a DBNull value into an empty string before encoding.
            return this.Context.Server.HtmlEncode(ReleaseRow[columnName].ToString());
        }
        private string UrlEncode(string columnName)
        {
            return HttpUtility.HtmlEncode(HttpUtility.UrlEncode(ReleaseRow[columnName].ToString()));
        }
    }
}
