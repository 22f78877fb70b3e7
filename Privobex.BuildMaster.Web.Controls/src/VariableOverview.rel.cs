using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Variables;

namespace Privobex.BuildMaster.Web.Controls
{
    partial class VariableOverview
    {
        /// <summary>
        /// With an application set (and no explicit Initialize), the control shows the variables of that
        /// application's release <see cref="ReleaseNumber"/>.
        /// </summary>
        public int? ApplicationId { get; set; }
        public string ReleaseNumber { get; set; }

        /// <summary>The values are shown in disabled setters.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>This control has no add icon; the older pages set it all the same.</summary>
        public bool HideAddIcon { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (this.initialized || this.ApplicationId == null)
                return;

            var release = DB.Releases_GetRelease(this.ApplicationId, this.ReleaseNumber).Releases_Extended.FirstOrDefault();
            var table = new DataTable();
            table.Columns.Add("Variable_Name");
            table.Columns.Add("Variable_Configuration");
            table.Columns.Add("Variable_Value");
            if (release != null)
            {
                foreach (var v in DB.Variables_GetReleaseVariables(release.Release_Id))
                {
                    var value = PrivobexLib.UTF8Encoding.GetString(v.Variable_Value);
                    var variable = new FreeTextVariable { Value = value };
                    table.Rows.Add(v.Variable_Name, Util.Persistence.SerializeToPersistedObjectXml(variable), value);
                }
            }

            this.Initialize(table);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!this.ReadOnly)
                return;

            foreach (var setter in this._Setters.Values)
                foreach (var control in setter.Controls.OfType<WebControl>())
                    control.Enabled = false;
        }
    }
}
