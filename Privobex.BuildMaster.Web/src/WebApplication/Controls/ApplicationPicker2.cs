/*
 * Fills a select list with the applications whose configuration the current user may manage,
 * ordered by group name and then by application name, and grouped by group. The chosen application
 * comes back as a nullable id.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationPicker2 : SelectList
    {
        public ApplicationPicker2()
        {
            var user = WebUserContext.UserInfo;

            this.Items.AddRange(
                Privobex.BuildMaster.Data.DB.Applications_GetApplications(null)
                .Where( a => WebUserContext.CanPerformTask( SecuredTask.Applications_ManageConfiguration, applicationId: a.Application_Id) )
                .OrderBy( a => a.ApplicationGroup_Name )
                .ThenBy( a => a.Application_Name )
                .Select( a => new SelectListItem( a.Application_Name, a.Application_Id.ToString(), group: a.ApplicationGroup_Name ) )
            );
        }

        public int? SelectedApplicationId
        {
            get { return Privobex.AH.ParseInt( this.SelectedValue ); }
            // Setting null clears the selection. Any other id is written as its string form, which
            // matches the item values built in the constructor.
            set { this.SelectedValue = value.HasValue ? value.ToString() : null; }
        }
    }
}
