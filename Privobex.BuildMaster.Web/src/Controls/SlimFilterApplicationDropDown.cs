/*
 * Drop-down of applications for a SlimFilter: a first entry "all applications" with value " ",
 * which is the default selection, then one entry per application with its ID as value;
 * SelectedApplicationId parses the selected value.
 */
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterApplicationDropDown : SlimFilterDropDown
    {
        public SlimFilterApplicationDropDown(SlimFilter filter)
            : base(filter)
        {
            this.ID = "ddlApplication";
            this.Items.Add(new ListItem("all applications", " "));
            this.Items.AddRange(
                (from a in DB.Applications_GetApplications(null, null)
                select new ListItem(a.Application_Name, a.Application_Id.ToString())).ToArray()
            );
        }

        public int? SelectedApplicationId
        {
            get { return AH.ParseInt(this.SelectedValue); }
        }
    }
}
