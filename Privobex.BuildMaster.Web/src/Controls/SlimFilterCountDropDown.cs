/*
 * Drop-down of row limits for a SlimFilter, one "last N" entry per value followed by "all" with
 * value " "; the parameterless form offers 25, 50 and 100, so "last 25" is selected by default.
 */
using System.Linq;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterCountDropDown : SlimFilterDropDown
    {
        public SlimFilterCountDropDown(SlimFilter filter)
            : this(filter, 25, 50, 100)
        {
        }
        public SlimFilterCountDropDown(SlimFilter filter, params int[] values)
            : base(filter)
        {
            this.ID = "ddlCount";
            this.Items.AddRange((from v in values select new ListItem("last " + v, v.ToString())).ToArray());
            this.Items.Add(new ListItem("all", " "));
        }

        public int? Count
        {
            get { return AH.ParseInt(this.SelectedValue); }
        }
    }
}
