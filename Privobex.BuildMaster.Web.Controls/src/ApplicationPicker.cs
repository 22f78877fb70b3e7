namespace Privobex.BuildMaster.Web.Controls
{
    using System;
    using System.Linq;
    using System.Web.UI.WebControls;
    using Privobex.BuildMaster.Data;
    using Privobex.BuildMaster.Data.Tables;
    using static Privobex.PrivobexLib;
    using Privobex.Web.Controls;

    /// <summary>
    /// Represents an application selector control.
    /// </summary>
    public sealed class ApplicationPicker : ComboSelect
    {
        /// <summary>
        /// Initializes a new instance of the ApplicationPicker class.
        /// </summary>
        public ApplicationPicker()
        {
            // Group and application names are joined with ":" in the item text below, so this
            // separator must stay in step with that literal.
            this.OptionGroupSeparator = ":";
            this.Init += this.ApplicationPicker_Init;
        }

        /// <summary>
        /// Gets or sets the ApplicationId of the selected application.
        /// </summary>
        public int? SelectedApplicationId
        {
            get { return Util.Int.ParseN(this.SelectedValue); }
            set { this.SelectedValue = value.HasValue ? value.ToString() : null; }
        }

        /// <summary>
        /// Gets or sets a predicate used for filtering the applications.
        /// When this property is set, only applications which satisfy this predicate are listed.
        /// </summary>
        public Predicate<Applications_Extended> Filter { get; set; }

        private void ApplicationPicker_Init(object sender, EventArgs e)
        {
            // The blank first item lets the picker start with no application chosen, which reads
            // back as a null SelectedApplicationId.
            this.Items.Add(new ListItem(string.Empty));

            // At design time no database is reachable, so only the blank item is shown.
            if (this.DesignMode)
                return;

            // Items are sorted by group then name so that items of the same group sit next to each
            // other under one ":"-separated group.
            this.Items.AddRange(
                (from a in StoredProcs.Applications_GetApplications(null, null).Execute()
                 where Filter == null || Filter(a)
                 orderby a.ApplicationGroup_Name, a.Application_Name
                 select new ListItem(a.ApplicationGroup_Name + ":" + a.Application_Name, a.Application_Id.ToString()))
                .ToArray()
            );
        }
    }
}
