/*
 * Shows a text box that suggests existing application group names as you type.
 * GetOrCreateApplicationGroup hands whatever text was entered to the database's get-or-create
 * group call and returns the nullable group id it gives back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationGroupPicker : ValidatingTextBox
    {
        public ApplicationGroupPicker() : this(new Context(false).ApplicationGroups_GetApplicationGroups())
        {
        }
        public ApplicationGroupPicker(IEnumerable<ApplicationGroups> groups)
        {
            this.DefaultText = "not in a group";
            // A null list falls back to loading all groups again. Only the group names are kept,
            // as autocomplete suggestions.
            this.AutoCompleteValues = (groups ?? DB.ApplicationGroups_GetApplicationGroups()).Select(g => g.ApplicationGroup_Name).ToArray();
        }

        public int? GetOrCreateApplicationGroup(Context db = null)
        {
            // When no context is passed, a new one is opened for this call only.
            db = db ?? new Context(false);
            return db.ApplicationGroups_GetOrCreateApplicationGroup(this.Text, null);
        }
    }
}
