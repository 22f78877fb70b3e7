/*
 * Check box that joins a SlimFilter: AutoPostBack posts back on each change, and OnCheckedChanged
 * then makes the parent filter redirect with the current selections.
 */
using System;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class SlimFilterCheckBox : CheckBox, ISlimFilterSelectable
    {
        public SlimFilterCheckBox(SlimFilter parentFilter)
        {
            this.AutoPostBack = true;
            this.ParentFilter = parentFilter;
        }

        public SlimFilter ParentFilter { get; private set; }
        public SlimFilterSelectedItem SelectedItem
        {
            get
            {
                this.EnsureID();
                // Saved with text "bool" and value "True" or "False", which the setter reads back
                // with bool.Parse.
                return new SlimFilterSelectedItem(this.ID, "bool", this.Checked.ToString());
            }
            set
            {
                this.Checked = bool.Parse(value.Value);
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            this.ParentFilter.PerformFiltering();
        }
    }
}
