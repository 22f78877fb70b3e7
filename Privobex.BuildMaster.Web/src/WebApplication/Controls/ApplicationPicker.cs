/*
 * Builds a dropdown of the applications the current user may edit and exposes the selection in
 * three ways: one id, an array of ids, or a "multiple" flag. The flag is kept only as an HTML
 * attribute. The id properties read and write the comma-joined SelectedValue string, so both views
 * share one stored value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationPicker : SelectList, ISimplePostControl
    {
        public ApplicationPicker(bool includeInactive = false)
        {
            // Applications failing the CanPerformTask check for ApplicationOptionsEditApplication
            // are left out. The rest are sorted by group name, then application name. Each item's
            // value is the id as a string, and the group name is passed as the item's fourth
            // argument.
            this.Items.AddRange(
                ApplicationCache.GetApplications(includeInactive)
                    .Where(
                        a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ApplicationOptionsEditApplication, applicationId: a.Application_Id)
                    )
                    .OrderBy(a => a.ApplicationGroup_Name)
                    .ThenBy(a => a.Application_Name)
                    .Select(a => new SelectListItem(a.Application_Name, a.Application_Id.ToString(), false, a.ApplicationGroup_Name))
            );
        }

        public bool Multiple
        {
            // The getter reports true for any non-empty "multiple" attribute. The setter with
            // false removes the attribute rather than blanking it, so the flag reads back as
            // false.
            get { return !string.IsNullOrEmpty(this.Attributes["multiple"]); }
            set
            {
                if (value)
                    this.Attributes["multiple"] = "multiple";
                else
                    this.Attributes.Remove("multiple");
            }
        }
        public BuildMaster.ApplicationId[] SelectedApplicationIds
        {
            get
            {
                // SelectedValue is split on commas and entries for which AH.ParseInt gives null
                // are dropped. A selection such as "3,7" yields two ids, and a null SelectedValue
                // is handled as an empty string.
                return (this.SelectedValue ?? "")
                    .Split(',')
                    .Select(s => AH.ParseInt(s))
                    .Where(s => s != null)
                    .Select(i => new BuildMaster.ApplicationId(i.Value))
                    .ToArray();
            }
            set
            {
                // A null array is treated as empty, which stores "" and clears the selection.
                this.SelectedValue = string.Join(",", (value ?? new BuildMaster.ApplicationId[0]).Select(id => id.ToString()));
            }
        }
        public int? SelectedApplicationId
        {
            get { return AH.ParseInt(this.SelectedValue); }
            // Null clears the selection by storing an empty string.
            set { this.SelectedValue = value?.ToString() ?? ""; }
        }
    }
}
