/*
 * Builds a modal form that creates a hybrid user directory from an ordered selection of existing
 * directories. The name field is checked on the server against existing directory names, and a
 * blank name falls back to a default. On save, the selected directory ids are put into a
 * HybridUserDirectory, which is serialized and stored under the chosen name. When the checkbox is
 * set, privileges are then copied once per selected directory using the new directory's id, and
 * the modal closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.Extensions.UserDirectories;
using Privobex.Extensions.UserDirectories.UserDirectoryListEditor;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [CanonicalUrl("/administration/security/directories/create-hybrid")]
    [ModalPage(MinimumHeight = 600, MinimumWidth = 700)]
    [PageTitle("Create Hybrid User Directory")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Administration_Security)]
    internal sealed class CreateHybridUserDirectoryPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<CreateHybridUserDirectoryPage>();

        protected override void CreateChildControls()
        {
            // Serves as the initial value, the placeholder and the fallback name when the field is
            // left blank.
            const string defaultName = "Hybrid Directory";
            var txtName = new SimpleInput
            {
                Value = defaultName,
                DefaultText = defaultName,
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = name =>
                {
                    // Because ServerValidateIfNullOrEmpty is set, this runs for an empty field
                    // too, and the empty name is checked as the default name. Once a directory
                    // named "Hybrid Directory" exists, a blank submission is therefore rejected.
                    name = AH.CoalesceString(name, defaultName);

                    // Names are compared after trimming and without regard to case, so " hybrid
                    // directory" clashes with an existing "Hybrid Directory".
                    if (DB.UserDirectories_GetDirectories().Any(d => string.Equals(d.UserDirectory_Name.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        return new ValidationResults(false, "Another directory is using that name.");
                    }

                    return new ValidationResults(true);
                }
            };

            var ctlDirectories = new UserDirectoryPicker();
            var chkCopyPrivileges = new SimpleCheckBox
            {
                Text = "Copy privileges defined on directories",
                Checked = true
            };

            var btnSave = new PostBackButtonLink("Save", () =>
            {
                // The ids keep the picker's selection order, which the help text describes as the
                // order in which the directories are queried.
                var hybrid = new HybridUserDirectory
                {
                    DirectoryIDs = ctlDirectories.SelectedDirectories.ToArray()
                };

                // The name is trimmed, and a result of "" becomes null and falls back to the
                // default. For example, "   " gives "", then null, then "Hybrid Directory". The
                // returned id is the new directory's id used below.
                var id = DB.UserDirectories_CreateOrUpdateDirectory(
                    (AH.NullIf(txtName.Value?.Trim(), "") ?? txtName.DefaultText.Trim()),
                    Persistence.SerializeToPersistedObjectXml(hybrid),
                    null
                );

                if (chkCopyPrivileges.Checked)
                {
                    // One copy call is made per selected directory, in selection order, with the
                    // new directory's id first and the source directory's id second.
                    foreach (int uid in ctlDirectories.SelectedDirectories)
                    {
                        DB.Security_CopyDirectoryPrivileges(id, uid);
                    }
                }

                this.CloseModalWindow();
            });

            this.MainContent.Add(
                new InfoBox(
                    InfoBoxType.Information,
                    new P("Hybrid Directories allow you to combine multiple user directories. ",
                        "See the ",
                        new A("https://docs.example/support/documentation/various/ldap/combining-with-built-in?utm_source=buildmaster", "Hybrid User Directory") { Target = "_top" },
                        " documentation to learn more."
                    )
                ),
                new SlimFormField(
                    "Directory name:",
                    txtName
                ),
                new SlimFormField(
                    "Directories to combine:",
                    ctlDirectories
                )
                {
                    HelpText = "The user directories that will be queried, in order."
                },
                new SlimFormField(
                    "Copy privileges:",
                    chkCopyPrivileges
                ),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
