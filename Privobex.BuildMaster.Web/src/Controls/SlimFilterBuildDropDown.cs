/*
 * Drop-down of builds for a SlimFilter, filled only once both an application and a release number
 * are known; otherwise it is disabled and holds just the "any build" entry.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterBuildDropDown : SlimFilterDropDown
    {
        private const string AnyBuild = " ";

        public SlimFilterBuildDropDown(SlimFilter filter, int? applicationId, string releaseNumber)
            : base(filter)
        {
            this.ID = "ddlBuild";
            this.Items.Add(new ListItem("any build", AnyBuild));

            if (applicationId == null || string.IsNullOrEmpty(releaseNumber))
            {
                this.Enabled = false;
            }
            else
            {
                // A single-argument ListItem uses the build number as both its text and its value.
                this.Items.AddRange(
                    (from b in DB.Builds_GetBuilds(applicationId, releaseNumber, null, null)
                    select new ListItem(b.Build_Number)).ToArray()
                );
            }
        }
        public string SelectedBuildNumber
        {
            get { return this.SelectedValue.NullIf(AnyBuild); }
        }
    }
}
