using System.Linq;
using System.Threading.Tasks;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Picks the scope of a setting: every application (unless locked to applications), an application group, or
    /// one application.
    /// </summary>
    internal sealed class ApplicationAndGroupPicker : Select
    {
        private ApplicationAndGroupPicker()
        {
        }

        public int? SelectedApplicationId
        {
            get => this.GetSelectedId("a");
            set => this.SelectedValue = value == null ? string.Empty : "a" + value;
        }
        public int? SelectedApplicationGroupId
        {
            get => this.GetSelectedId("g");
            set => this.SelectedValue = value == null ? string.Empty : "g" + value;
        }

        /// <summary>
        /// With lockApplications (a user who may not manage every application), the global choice is left out.
        /// </summary>
        public static Task<ApplicationAndGroupPicker> CreateAsync(bool lockApplications)
        {
            var picker = new ApplicationAndGroupPicker();
            if (!lockApplications)
                picker.Items.Add(new Option("(all applications)", string.Empty));

            picker.Items.AddRange(ApplicationCache.GetGroups().OrderBy(g => g.ApplicationGroup_Name).Select(g => new Option("Group: " + g.ApplicationGroup_Name, "g" + g.ApplicationGroup_Id)));
            picker.Items.AddRange(ApplicationCache.GetApplications().OrderBy(a => a.Application_Name).Select(a => new Option(a.Application_Name, "a" + a.Application_Id)));
            return Task.FromResult(picker);
        }

        private int? GetSelectedId(string prefix)
        {
            var value = this.SelectedValue;
            return value != null && value.StartsWith(prefix) && int.TryParse(value.Substring(prefix.Length), out int id) ? id : null;
        }
    }
}
