/*
 * A drop-down of servers whose items are built on first child creation. The items are an optional
 * default item followed by the servers returned by Environments_GetServers("Y"), narrowed by
 * Filter when one is set, with the server name as text and the id as value. If Items already holds
 * entries, for example after an earlier call, nothing is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ServerPicker : DropDownList
    {
        public ServerPicker()
        {
        }

        public Func<Data.Tables.Servers, bool> Filter { get; set; }
        public ListItem DefaultNullItem { get; set; }

        public int? SelectedServerId
        {
            // The parsed result is an int? built from the selected item's value.
            get { return Util.Int.ParseN(this.SelectedValue); }
            set
            {
                // The items are built first so the assigned value can be matched against them. A
                // null value gives "" through Nullable<int>.ToString(), so the item whose value is
                // the empty string is selected.
                this.EnsureChildControls();
                this.SelectedValue = value.ToString();
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (this.Items.Count > 0)
                return;

            if (this.DefaultNullItem != null)
                this.Items.Add(this.DefaultNullItem);

            IEnumerable<Data.Tables.Servers> servers = StoredProcs.Environments_GetServers("Y").Execute();
            if (Filter != null)
                servers = servers.Where(Filter);

            this.Items.AddRange(
                servers.Select(s => new ListItem(s.Server_Name, s.Server_Id.ToString())).ToArray()
            );
        }
    }
}
