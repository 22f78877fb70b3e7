/*
 * Shows an application's build history beneath a sentence-style filter that reads "Show [count]
 * builds in [status] status for [release]". CreateChildControls builds the three ListSnippet
 * selectors and the BuildHistory grid. The Load handler then copies each selector's chosen value
 * into the grid's filters, turning the "all" and "any" choices into null. Release choices come
 * from the application's releases, and the one matching the inherited ReleaseNumber is
 * preselected.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("builds")]
    internal sealed class History : BuildPageBase
    {
        private ListSnippet countSnippet;
        private ListSnippet statusSnippet;
        private ListSnippet releaseSnippet;
        private Controls.BuildHistory ctlBuildHistory;

        public History()
        {
            this.Load += (s, e) =>
            {
                // Forces CreateChildControls to run if it has not already, so the snippet and grid
                // fields read below are not null.
                this.EnsureChildControls();
                // Every count item's value is a digit string, so the parse succeeds. For example,
                // "50" becomes 50, while the "all" item's "0" is passed on as null by NullIf(0).
                this.ctlBuildHistory.BuildCount = int.Parse(this.countSnippet.SelectedItem.Value).NullIf(0);
                // The "any" item carries an empty string, which becomes null. Other items pass
                // status names such as "Rejected".
                this.ctlBuildHistory.BuildStatus = this.statusSnippet.SelectedItem.Value.NullIf("");
                this.ctlBuildHistory.ReleaseNumber = this.releaseSnippet.SelectedItem.Value.NullIf("");
            };

        }

        protected override Privobex.Web.ClientResources.ResourceVersion TargetClientScriptVersion
        {
            get 
            {
                return Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;
            }
        }
        protected override SecuredTask[] TasksPerformed
        {
            get 
            {
                return new SecuredTask[] { SecuredTask.BuildView };
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            var row = StoredProcs.Applications_GetApplication(this.ApplicationId).ExecuteDataRow();
            this.Title = row["Application_Name"] + " Build History";

            this.countSnippet = new ListSnippet();
            this.countSnippet.Items.Add(new ListSnippetItem("last 25", "25"));
            this.countSnippet.Items.Add(new ListSnippetItem("last 50", "50"));
            this.countSnippet.Items.Add(new ListSnippetItem("last 100", "100"));
            this.countSnippet.Items.Add(new ListSnippetItem("all", "0"));

            this.statusSnippet = new ListSnippet();
            this.statusSnippet.Items.Add(new ListSnippetItem("any", ""));
            this.statusSnippet.Items.Add(new ListSnippetItem("active", "Active"));
            this.statusSnippet.Items.Add(new ListSnippetItem("deployed", "Deployed"));
            this.statusSnippet.Items.Add(new ListSnippetItem("rejected", "Rejected"));

            this.releaseSnippet = new ListSnippet();
            this.releaseSnippet.Items.Add(new ListSnippetItem("any release", ""));
            // Each item's value is the release number, and its text is "release " plus the number
            // followed by ConcatNE of " (", the release name and ")". Selected is set only for the
            // release equal to the inherited ReleaseNumber.
            this.releaseSnippet.Items.AddRange(
                from r in StoredProcs.Releases_GetReleases(this.ApplicationId, null, null).Execute()
                select new ListSnippetItem("release " + r.Release_Number + Privobex.BuildMaster.Util.ConcatNE(" (", r.Release_Name, ")"), r.Release_Number)
                {
                    Selected = r.Release_Number == this.ReleaseNumber
                }
            );
            
            this.ctlBuildHistory = new Controls.BuildHistory()
            {
                ApplicationId = this.ApplicationId,
                ShowReleaseColumn = true,
                ShowColumnNames = true
            };

            // The text snippets and selectors are added in sentence order, so the filter renders
            // as one readable phrase above the grid.
            this.MainContent.Add(
                new PageHeading() { Title = this.Title },
                new Privobex.BuildMaster.Web.Controls.FilterString()
                {
                    Snippets =
                        {
                            new Privobex.BuildMaster.Web.Controls.TextSnippet() {Text = "Show"},
                            countSnippet, 
                            new Privobex.BuildMaster.Web.Controls.TextSnippet() {Text = "builds in"},
                            statusSnippet,
                            new Privobex.BuildMaster.Web.Controls.TextSnippet() {Text = "status for"},
                            releaseSnippet,
                        }
                },
                ctlBuildHistory
            );
        }
     }
}
