/*
 * A drop-down list that fills itself during its Init event, adding one item per entry from
 * DeployableTypes.ToArray(). Each item shows DeployableTypes.GetName of the entry as its text and
 * uses the entry itself as its value.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class DeployableTypePicker : DropDownList
    {
        public DeployableTypePicker()
        {
            this.Init += this.DeployableTypePicker_Init;
        }

        private void DeployableTypePicker_Init(object sender, EventArgs e)
        {
            foreach (var t in DeployableTypes.ToArray())
                this.Items.Add(new ListItem(DeployableTypes.GetName(t), t));
        }
    }
}
