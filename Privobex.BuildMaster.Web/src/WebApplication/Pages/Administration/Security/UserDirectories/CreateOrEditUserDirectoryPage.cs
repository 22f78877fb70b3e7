/*
 * Shows a modal administration page for creating a new user directory of a given type or editing a
 * stored one. CreateChildControls first resolves the directory: with an id it loads the stored row
 * and builds the instance, otherwise it starts from the requested type with no instance. It then
 * builds a name box with a uniqueness check, the type's editor, two test buttons and a Save
 * button. All three buttons share the captured userDirectory variable and editor: each copies the
 * current form values into the instance before using it. Test output goes into a hidden results
 * div that a jQuery dialog shows once a test has run.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Editors;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ExtensionEditor = Privobex.BuildMaster.Web.Controls.Extensions.ExtensionEditor; // not the library's ExtensionEditor
using UserDirectoryEditor = Privobex.BuildMaster.Web.Controls.Extensions.UserDirectoryEditor;
using InfoBox = Privobex.Web.Controls.InfoBox;
using Tables = Privobex.BuildMaster.Data.Tables;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [ModalPage(MinimumWidth = 700, MinimumHeight = 600)]
    [PageTitle("Configure User Directory")]
    [CanonicalUrl("/administration/security/directories/edit")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageUserDirectories)]
    internal sealed class CreateOrEditUserDirectoryPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Builds the URL for editing an existing directory; only UserDirectoryId is passed, and
        /// the type is read from the stored instance.
        /// </summary>
        public static string BuildUrl(int id)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditUserDirectoryPage>(Arg("UserDirectoryId", id));
        }
        /// <summary>
        /// Builds the URL for creating a new directory of the given type; no id is passed, so Save
        /// creates rather than updates.
        /// </summary>
        public static string BuildUrl(Type type)
        {
            return HttpArgumentProvider.BuildUrl<CreateOrEditUserDirectoryPage>(Arg("Type", type));
        }

        /// <summary>
        /// Type requested by the URL when creating; when editing, CreateChildControls replaces it
        /// with the stored instance's type.
        /// </summary>
        [QualifiedTypeQueryStringArgument(IsOptional = true)]
        public Type Type { get; set; }
        /// <summary>
        /// Id of the directory being edited; null means a new directory is being created.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? UserDirectoryId { get; set; }

        /// <summary>
        /// Builds the whole form on each request. The button lambdas capture the local variables
        /// declared here, so state such as the instance lives only for the current request.
        /// </summary>
        protected override void CreateChildControls()
        {
            UserDirectory userDirectory;

            Tables.UserDirectories directory;
            ExtensionEditor editor;

            // An id takes precedence over Type; Type is only looked at when no id is given.
            if (this.UserDirectoryId != null)
            {
                // If no row has this id, directory is null and is passed to the factory as is.
                directory = DB.UserDirectories_GetDirectories().FirstOrDefault(u => u.UserDirectory_Id == this.UserDirectoryId);
                try
                {
                    userDirectory = Factory.CreateUserDirectory(directory);
                }
                catch (Exception ex)
                {
                    // When the stored directory can't be built, the page shows only the error and
                    // a close button. The return skips the form, so nothing can be saved over the
                    // broken entry.
                    this.MainContent.Add(
                        InfoBox.Error(
                            new P("There was an error deserializing this user directory. This is likely because its containing extension is not loaded, or it is misconfigured. ",
                            "User directories and the default Admin account can be reset by running: " + ChangeUserDirectoryPage.ResetCommand),
                            new P("The underlying error was: ", ex.Message)
                        ),
                        new ActionButtonContainer(new CloseModalButtonLink())
                    );
                    return;
                }
                // The instance's own type overrides any Type from the query string, so the editor
                // and title match what is stored.
                this.Type = userDirectory.GetType();
                editor = UserDirectoryEditor.GetEditor(this.Type);
                // Fills the editor with the stored settings.
                editor.BindToInstance(userDirectory);
            }
            else if (this.Type != null)
            {
                // A new directory has no row and no instance yet; the instance is created lazily
                // by the first test or by Save.
                directory = null;
                userDirectory = null;
                editor = UserDirectoryEditor.GetEditor(this.Type);
            }
            else
            {
                // Neither an id nor a type was supplied, so there is nothing to edit or create.
                throw new ArgumentNullException(nameof(this.UserDirectoryId));
            }

            // With no DisplayName attribute the null-conditional yields null, which concatenates
            // as empty, so the title is just "Edit ".
            this.Title = "Edit " + this.Type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;

            // DefaultText doubles as the fallback name: Save stores it when the box is left blank.
            var txtName = new SimpleInput
            {
                Value = directory?.UserDirectory_Name,
                DefaultText = this.Type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Type.Name,
                ServerValidateIfNullOrEmpty = true,
                ServerValidate = (name) =>
                {
                    name = AH.CoalesceString(name, this.Type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.Type.Name);
                    // Checks every other directory for the same name, ignoring surrounding spaces
                    // and case, so "Corp LDAP " clashes with "corp ldap". For a new directory
                    // UserDirectoryId is null, so no row is excluded.
                    if (DB.UserDirectories_GetDirectories().Where(d => d.UserDirectory_Id != this.UserDirectoryId && string.Equals(d.UserDirectory_Name.Trim(), name?.Trim(), StringComparison.OrdinalIgnoreCase)).Any())
                        return new ValidationResults(false, "Another directory is using that name.");
                    else
                        return new ValidationResults(true);
                }
            };

            // test
            var divSearchResults = new Div { Visible = false, ID = "ctlSearchResultsContainer" };

            var txtTestSearch = new SimpleInput
            {
                Style = "width: 80%",
                DefaultText = "A search string such as \"admi\""
            };
            // Runs a principal search with the unsaved settings and writes the outcome into the
            // results div.
            var btnTestSearch = new PostBackButtonLink("Test", () =>
            {
                var output = new StringBuilder();
                // Collects log messages from the directory so they can be shown under the result.
                void OutputWrite(object sender, Privobex.Diagnostics.LogMessageEventArgs e)
                {
                    output.AppendLine($"[{e.Level}] {e.Message}");
                }

                try
                {
                    // Creates the instance through its parameterless constructor only when none
                    // exists. The assignment goes to the captured variable, so Save in the same
                    // request would reuse this object.
                    userDirectory = userDirectory ?? (UserDirectory)Activator.CreateInstance(this.Type);
                    // Copies the current form values in, so the test uses what is on screen rather
                    // than what is stored.
                    editor.WriteToInstance(userDirectory);

                    userDirectory.MessageLogged += OutputWrite;

                    // Blocks on the async enumeration until all results are collected.
                    var results = userDirectory.FindPrincipalsAsync(txtTestSearch.Value).ToListAsync().GetAwaiter().GetResult();
                    if (results.Count == 0)
                    {
                        divSearchResults.Controls.Add(
                            InfoBox.Warning(
                                new P("No users or groups found for ", new Element("code", txtTestSearch.Value))
                            )
                        );
                    }
                    else
                    {
                        // Groups get a "[G] " prefix and a missing display name falls back to the
                        // name, e.g. group "Admins" with no display name shows "[G] Admins
                        // (Admins)".
                        divSearchResults.Controls.Add(
                            InfoBox.Success(
                                new P("The following principals were found for", new Element("code", txtTestSearch.Value), ":"),
                                new Ul(results.Select(r => new Li(r is IUserDirectoryGroup ? "[G] " : "", r.Name, " (" + (r.DisplayName ?? r.Name) + ")")))
                            )
                        );
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad type or connection, is reported with its
                    // message only.
                    divSearchResults.Controls.Add(
                        InfoBox.Error(
                            new P("Error: " + ex.Message)
                        )
                    );
                }
                finally
                {
                    // Runs whether the test succeeded or failed, so log messages also appear next
                    // to an error.
                    if (output.Length > 0)
                    {
                        divSearchResults.Controls.Add(
                            new Element("textarea", output.ToString())
                            {
                                Style = "width:500px; height:50px;"
                            }
                        );
                    }
                    // Making the div visible is what lets the dialog open on this postback.
                    divSearchResults.Visible = true;
                }
            });

            var txtTestUser = new SimpleInput
            {
                Style = "width: 80%",
                DefaultText = "Full user name, such as \"Administrator\""
            };
            var txtTestUserGroup = new SimpleInput
            {
                Style = "width: 80%",
                DefaultText = "(Optional) Full group name, such as \"Administrators\""
            };
            // Looks up one user by full name with the unsaved settings, and optionally checks that
            // user's membership in a group.
            var btnTestUser = new PostBackButtonLink("Test", () =>
            {
                var output = new StringBuilder();
                void OutputWrite(object sender, Privobex.Diagnostics.LogMessageEventArgs e)
                {
                    output.AppendLine($"[{e.Level}] {e.Message}");
                }

                try
                {
                    userDirectory = userDirectory ?? (UserDirectory)Activator.CreateInstance(this.Type);
                    editor.WriteToInstance(userDirectory);

                    userDirectory.MessageLogged += OutputWrite;

                    // A null result means the user was not found.
                    var user = userDirectory.TryGetUser(txtTestUser.Value);
                    if (user == null)
                    {
                        divSearchResults.Controls.Add(
                            InfoBox.Warning(
                                new P("User ", new Element("code", txtTestUser.Value), " not found.")
                            )
                        );
                        // Skips the group check; the finally block still shows the log and the
                        // div.
                        return;
                    }

                    divSearchResults.Controls.Add(
                        InfoBox.Success(
                            new P("User ", new Element("code", txtTestUser.Value), " found: "),
                            new Ul(
                                new Li("Name: ", user.Name ?? ""),
                                new Li("EmailAddress: ", user.EmailAddress ?? ""),
                                new Li("DisplayName: ", user.DisplayName ?? "")
                            )
                        )
                    );

                    // Membership is only tested when a group name was entered.
                    if (!string.IsNullOrEmpty(txtTestUserGroup.Value))
                    {
                        if (user.IsMemberOfGroup(txtTestUserGroup.Value))
                        {
                            divSearchResults.Controls.Add(
                                InfoBox.Success(
                                    new P("Member of ", new Element("code", txtTestUserGroup.Value))
                                )
                            );
                        }
                        else
                        {
                            divSearchResults.Controls.Add(
                                InfoBox.Warning(
                                    new P("Is not member of ", new Element("code", txtTestUserGroup.Value))
                                )
                            );
                        }
                    }
                }
                catch (Exception ex)
                {
                    divSearchResults.Controls.Add(
                        InfoBox.Error(
                            new P("Error: " + ex.Message)
                        )
                    );
                }
                finally
                {
                    if (output.Length > 0)
                    {
                        divSearchResults.Controls.Add(
                            new Element("textarea", output.ToString())
                            {
                                Style = "width:500px; height:50px;"
                            }
                        );
                    }
                    divSearchResults.Visible = true;
                }
            });

            // Saves the current form values under the chosen name, then closes the modal.
            var btnSave = new PostBackButtonLink("Save", () =>
            {
                // Reuses the instance if a test already created or loaded it.
                userDirectory = userDirectory ?? (UserDirectory)Activator.CreateInstance(this.Type);
                editor.WriteToInstance(userDirectory);
                // A blank or all-space name is stored as the trimmed default text. The current id
                // is passed along, and it is null for a new directory.
                DB.UserDirectories_CreateOrUpdateDirectory(
                    AH.NullIf(txtName.Value?.Trim(), "") ?? txtName.DefaultText.Trim(),
                    Persistence.SerializeToPersistedObjectXml(userDirectory),
                    UserDirectory_Id: this.UserDirectoryId
                );

                this.CloseModalWindow();
            });

            // The results div starts hidden, so the jQuery dialog bound to it only appears after a
            // test button has filled it and made it visible.
            this.MainContent.Add(
                new SlimFormField("Type:", txtName.DefaultText),
                new SlimFormField("Directory name:", txtName),
                editor.EditorControl,

                new SlimFormField("Test searching:", 
                    txtTestSearch, 
                    new InlineButtonContainer(btnTestSearch)),

                new SlimFormField("Test get user:", 
                    new Div(txtTestUser),
                    new Div(txtTestUserGroup, new InlineButtonContainer(btnTestUser))),

                divSearchResults,
                new JQueryMethodWithArgs
                {
                    Target = divSearchResults,
                    JQueryMethod = "dialog",
                    MethodArgs = new 
                    {
                        autoOpen = true, 
                        width = 600, 
                        height = 400, 
                        title = "Directory Search Test"
                    }
                },

                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
