/*
 * Edits the automatic infrastructure sync settings held in BuildMasterConfig.InfrastructureSync:
 * whether sync is enabled, whether it runs as a dry run, and which secure resource it connects to.
 * The dropdown offers only secure resources whose instance type is BuildMasterSecureResource or
 * OtterSecureResource. Each option's value is the resource's qualified name. On Save, turning sync
 * on without dry run first writes a timestamped JSON backup of the current infrastructure; only
 * after that are the three settings stored and the modal closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.SecureResources;
using Privobex.IO;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using CredentialName = Privobex.BuildMaster.Extensibility.Credentials.CredentialName;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Infrastructure
{
    [ModalPage(Width = 600, Height = 400)]
    [PageTitle("Automatic Infrastructure Sync Settings")]
    [CanonicalUrl("/administration/infrastructure/sync-settings")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageInfrastructure)]
    internal sealed class InfrastructureSyncSettingsPage : BuildMasterSimplePage
    {
        public static new string BuildUrl() => HttpArgumentProvider.BuildUrl<InfrastructureSyncSettingsPage>();

        protected override void CreateChildControls()
        {
            // Option text is the resource name and option value the qualified name, which is
            // parsed back with CredentialName.TryParse on save.
            var instanceOptions = Privobex.SDK.GetSecureResources()
                .Where(c => c.InstanceType == typeof(BuildMasterSecureResource) || c.InstanceType == typeof(OtterSecureResource))
                .Select(c => new Option(c.Name, c.QualifiedName));
            var ddlResources = new Select(instanceOptions);
            // Preselects the currently stored resource name in the dropdown.
            ddlResources.SelectedValue = BuildMaster.BuildMasterConfig.InfrastructureSync.SecureResourceName;

            var chkEnabled = new SimpleCheckBox
            {
                Text = "Enabled - automatically synchronize infrastructure from an external BuildMaster/Otter host",
                Checked = BuildMaster.BuildMasterConfig.InfrastructureSync.Enabled
            };
            var chkDryRun = new SimpleCheckBox
            {
                Text = "Enabled - do not save any changes during synchronization",
                Checked = BuildMaster.BuildMasterConfig.InfrastructureSync.DryRun
            };

            var ctlError = new InfoBox(InfoBoxType.Error) { Visible = false };

            var btnSave = new PostBackButtonLink(
                "Save",
                () =>
                {
                    // A backup is only needed when sync is live and may change data; disabled or
                    // dry-run settings skip it. Because the backup runs before the assignments, an
                    // exception while writing it leaves the stored settings unchanged.
                    if (chkEnabled.Checked && !chkDryRun.Checked)
                        BackupInfrastructure();

                    BuildMaster.BuildMasterConfig.InfrastructureSync.Enabled = chkEnabled.Checked;
                    BuildMaster.BuildMasterConfig.InfrastructureSync.DryRun = chkDryRun.Checked;
                    // TryParse returning null, for example when nothing is selected, stores null
                    // through the null-conditional operator.
                    BuildMaster.BuildMasterConfig.InfrastructureSync.SecureResourceName = CredentialName.TryParse(ddlResources.SelectedValue)?.FullName;

                    this.CloseModalWindow();
                }
            );

            // With no matching resources, the dropdown is hidden and a warning linking to the
            // secure resources list is shown instead; the two visibility tests are exact opposites
            // on the item count.
            this.MainContent.Add(
                ctlError,
                InfoBox.Info(
                    new P("Infrastructure Synchronization will connect this BuildMaster instance to either a BuildMaster or Otter instance, pull configuration from that instance, and updates the infrastructure configuration as needed. See our",
                        PrivobexDocsLink.InfrastructureSync("Infrastructure Synchronization Documentation"),
                        " to learn more."
                    )
                ),
                new SlimFormField(
                    "Automatic sync:",
                    chkEnabled
                ),
                new SlimFormField("Instance to sync:",
                    new Div(ddlResources) { Visible = ddlResources.Items.Count > 0 },
                    new InfoBox(
                        "A BuildMaster or Otter ",
                        new A(Pages.SecureResources.ListSecureResourcesPage.BuildUrl(), "secure resource") { Target = "_top" },
                        " is required."
                    ) { BoxType = InfoBoxType.Warning, Visible = ddlResources.Items.Count == 0 }
                ),
                new SlimFormField(
                    "Dry run mode:",
                    chkDryRun
                ),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }

        /// <summary>
        /// Writes the current infrastructure as JSON into a Backup/Infrastructure folder under the
        /// base working directory.
        /// </summary>
        private static void BackupInfrastructure()
        {
            var dir = PathEx.Combine(BuildMaster.Configuration.CoreConfig.BaseWorkingDirectory, "Backup", "Infrastructure");
            // Ensures the folder exists before the file is opened in it.
            DirectoryEx.Create(dir);

            var now = DateTime.Now;
            // The file name is local time to the second, and FileMode.Create overwrites, so two
            // backups within the same second leave only the later one.
            using (var stream = FileEx.Open(PathEx.Combine(dir, now.ToString("yyyy-MM-dd-HHmmss") + ".json"), FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
            {
                var infra = new AllInfrastructureJsonModel(DB.Infrastructure_GetInfrastructure());
                infra.Write(writer, true);
            }
        }
    }
}
