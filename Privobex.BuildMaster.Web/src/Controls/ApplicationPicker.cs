/*
 * Fills a drop-down on Init with a blank entry followed by each stored-procedure application that
 * passes the optional Filter, with the application id as each item's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ApplicationPicker : DropDownList
    {
        public ApplicationPicker()
            : base()
        {
            this.Init += (s, e) =>
            {
                // The blank first item lets the list start with no application chosen.
                this.Items.Add(String.Empty);
                this.Items.AddRange(
                    StoredProcs.Applications_GetApplications(null)
                    .Execute()
                    .Where(a => this.Filter == null || this.Filter(a))
                    .Select(a => new ListItem(a.Application_Name, a.Application_Id.ToString()))
                    .ToArray()
                );
            };
        }

        /// <summary>
        /// Set this before Init runs, since the items are built only then; null keeps every
        /// application.
        /// </summary>
        public Predicate<Tables.Applications_Extended> Filter { get; set; }
        public int? SelectedApplicationId
        {
            get { return Util.Int.ParseN(this.SelectedValue); }
            // A null id becomes an empty string, which selects the blank item.
            set { this.SelectedValue = value.ToString(); }
        }
    }
}
