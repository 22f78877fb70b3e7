/*
 * Drop-down of releases for a SlimFilter, disabled with only the "any release" entry when no
 * application is given, otherwise listing each release name with its release number as value.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterReleaseDropDown : SlimFilterDropDown
    {
        private const string AnyRelease = " ";

        public SlimFilterReleaseDropDown(SlimFilter filter, int? applicationId)
            : base(filter)
        {
            this.ID = "ddlRelease";
            this.Items.Add(new ListItem("any release", AnyRelease));

            if (applicationId == null)
            {
                this.Enabled = false;
            }
            else
            {
                this.Items.AddRange(
                    (from r in DB.Releases_GetReleasesSlim(applicationId, null, null)
                    select new ListItem(r.Release_Name, r.Release_Number)).ToArray()
                );
            }
        }
        public string SelectedReleaseNumber
        {
            // AnyRelease is the value carried by the "any release" entry, and the selected value
            // is checked against it here.
            get { return this.SelectedValue.NullIf(AnyRelease); }
        }
    }
}
