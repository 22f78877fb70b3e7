/*
 * Base drop-down for SlimFilter children: AutoPostBack posts back on every change, after which the
 * parent filter redirects with all current selections, and the selection is saved and restored
 * through the filter's query-string parameter.
 */
using System;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class SlimFilterDropDown : DropDownList, ISlimFilterSelectable
    {
        public SlimFilter ParentFilter { get; private set; }

        public SlimFilterDropDown(SlimFilter parentFilter)
        {
            this.AutoPostBack = true;
            this.ParentFilter = parentFilter;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            this.ParentFilter.PerformFiltering();
        }

        /// <summary>
        /// Implemented explicitly because DropDownList already has a SelectedItem property of type
        /// ListItem.
        /// </summary>
        SlimFilterSelectedItem ISlimFilterSelectable.SelectedItem
        {
            get
            {
                this.EnsureID();
                return new SlimFilterSelectedItem(this.ID, this.SelectedItem.Text, this.SelectedItem.Value);
            }
            set
            {
                this.SelectedValue = value.Value;
            }
        }
    }
}
