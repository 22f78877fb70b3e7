/*
 * A tag box that lists every environment by name and preselects the given environments. The chosen
 * names are turned back into environment Ids through a name-to-Id map that is built from the same
 * query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Represents a widget that can find multiple environments.
    /// </summary>
    internal sealed class MultipleEnvironmentSelector : TagTextBox
    {
        private readonly Dictionary<string, int> environmentNameToIdMap;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultipleEnvironmentSelector"/> class.
        /// </summary>
        /// <param name="selectedEnvironments">Environments to select.</param>
        public MultipleEnvironmentSelector(IEnumerable<Data.Tables.Environments_Extended> selectedEnvironments = null)
        {
            selectedEnvironments = selectedEnvironments ?? new Data.Tables.Environments_Extended[0];

            var environments = DB.Environments_GetEnvironments();
            this.Tags = from s in environments select s.Environment_Name;
            this.SelectedTags.AddRange(from s in selectedEnvironments select s.Environment_Name);
            this.DefaultText = "Select environments...";
            // ToDictionary throws when two environments share the same name.
            this.environmentNameToIdMap = environments.ToDictionary(s => s.Environment_Name, s => s.Environment_Id);
        }

        public string SelectedEnvironmentIdsCsv
        {
            // Each selected name is mapped to its Id and the Ids are joined with commas, so tags
            // mapped to 2 and 5 give "2,5". A tag that is not in the map throws
            // KeyNotFoundException.
            get { return string.Join(",", this.SelectedTags.Select(tag => this.environmentNameToIdMap[tag].ToString())); }
        }
    }
}
