/*
 * Shows a modal page for editing the settings of one stored user directory, with three test
 * buttons and a Save button. CreateChildControls loads the directory row by id, deserializes its
 * configuration, and builds one text box for each persisted property. Every click handler first
 * copies the text boxes back onto that same deserialized instance, so tests run against unsaved
 * edits. Tests show results inline or in a shared error box. Save writes the serialized instance
 * back over the same row and closes the modal.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ValidatingTextBox = Privobex.Web.Controls.ValidatingTextBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.UserDirectories
{
    [CanonicalUrl("/administration/security/configure-directory")]
    [ModalPage, PageTitle("Configure User Directory"), SecuredTaskRequired(SecuredTask.ManageUserDirectories)]
    internal sealed class ConfigureUserDirectoryPage : BuildMasterPage
    {
        [QueryStringArgument]
        public int DirectoryId { get; set; }

        /// <summary>
        /// The argument name matches DirectoryId, which the page reads back from the query string.
        /// </summary>
        public static string BuildUrl(int directoryId)
        {
            return BuildMasterPage.BuildBaseUrl<ConfigureUserDirectoryPage>(PrivobexPageBase.Arg("DirectoryId", directoryId));
        }
        protected override void CreateChildControls()
        {
            // First throws if no row has this id, so an unknown DirectoryId fails page
            // construction.
            var directory = DB.UserDirectories_GetDirectories().First(d => d.UserDirectory_Id == this.DirectoryId);

            // Stays hidden until a test handler catches an exception. It is added before the
            // property fields, so errors render at the top.
            var ctlTest = new InfoBox() { Visible = false };
            this.MainContent.Add(ctlTest);
            var ctlTestSearchResults = new LiteralControl();
            var ctlTestGetPrincipalResults = new LiteralControl();
            var ctlTestIsMemberOfGroupResults = new LiteralControl();

            // The cast throws if the stored configuration does not deserialize to a UserDirectory.
            var userDirectory = (Privobex.Extensibility.UserDirectories.UserDirectory)Persistence.DeserializeFromPersistedObjectXml(directory.UserDirectory_Configuration);

            // Only properties marked Persistent are editable, sorted by name so field order is
            // stable. Each current value becomes the box's initial text, with null shown as an
            // empty box.
            var properties = (from p in userDirectory.GetType().GetProperties()
                              where p.GetCustomAttribute<PersistentAttribute>() != null
                              orderby p.Name
                              select new
                              {
                                  Info = p,
                                  Value = p.GetValue(userDirectory, null)
                              })
                              .Select(a => new
                              {
                                  a.Info,
                                  TextBox = new ValidatingTextBox { Text = a.Value != null ? a.Value.ToString() : string.Empty }
                              })
                              .ToList();

            // With no persisted properties, the info message replaces the fields, but the test and
            // Save controls are still added below.
            if (properties.Count == 0)
                this.MainContent.Add(new InfoBox(InfoBoxType.Information, new P("This user directory does not have any properties to configure.")));
            else
            {
                foreach (var prop in properties)
                    this.MainContent.Add(new SlimFormField(prop.Info.Name + ":", prop.TextBox));
            }

            var txtSearch = new ValidatingTextBox { Width = 320, DefaultText = "search users and groups" };
            var btnTestSearch = new PostBackButtonLink { InnerText = "Test", Style = "float: right;" };
            btnTestSearch.Click += (s, e) =>
            {
                try
                {
                    foreach (var prop in properties)
                        prop.Info.SetValue(userDirectory, Convert.ChangeType(prop.TextBox.Text, prop.Info.PropertyType), null);

                    // Blocks the request until the async search finishes and every match is
                    // collected into a list.
                    var results = userDirectory.FindPrincipalsAsync(txtSearch.Text).ToListAsync().GetAwaiter().GetResult();
                    if (results.Count == 0)
                        ctlTestSearchResults.Text = "No users or groups found.";
                    else
                        ctlTestSearchResults.Text = string.Join("<br/>", results.Select(r => HttpUtility.HtmlEncode(r.DisplayName + " (" + r.Name + ")")));
                }
                catch (Exception ex)
                {
                    ctlTestSearchResults.Text = string.Empty;
                    ctlTest.BoxType = InfoBoxType.Error;
                    // Controls.Add appends, so if more than one handler fails in the same request,
                    // each error message stacks in the box.
                    ctlTest.Controls.Add(new HtmlEncodedLiteral("Error: " + ex.Message));
                    ctlTest.Visible = true;
                }
            };

            var txtGetPrincipal = new ValidatingTextBox { Width = 320, DefaultText = "principal name" };
            var btnTestGetPrincipal = new PostBackButtonLink { InnerText = "Test", Style = "float: right;" };
            btnTestGetPrincipal.Click += (s, e) =>
            {
                try
                {
                    foreach (var prop in properties)
                        prop.Info.SetValue(userDirectory, Convert.ChangeType(prop.TextBox.Text, prop.Info.PropertyType), null);

                    // A null result means the name did not resolve, which is shown as a message
                    // rather than an error.
                    var result = userDirectory.TryGetPrincipal(txtGetPrincipal.Text);
                    if (result == null)
                        ctlTestGetPrincipalResults.Text = "No users or groups found.";
                    else
                        ctlTestGetPrincipalResults.Text = HttpUtility.HtmlEncode(result.DisplayName + " (" + result.Name + ")");
                }
                catch (Exception ex)
                {
                    ctlTestGetPrincipalResults.Text = string.Empty;
                    ctlTest.BoxType = InfoBoxType.Error;
                    ctlTest.Controls.Add(new HtmlEncodedLiteral("Error: " + ex.Message));
                    ctlTest.Visible = true;
                }
            };

            var txtIsMemberOfGroup = new ValidatingTextBox { Width = 320, DefaultText = "group name" };
            var btnTestIsMemberOfGroup = new PostBackButtonLink { InnerText = "Test", Style = "float: right;" };
            btnTestIsMemberOfGroup.Click += (s, e) =>
            {
                try
                {
                    foreach (var prop in properties)
                        prop.Info.SetValue(userDirectory, Convert.ChangeType(prop.TextBox.Text, prop.Info.PropertyType), null);

                    // The principal is resolved from the get-principal box. That box must hold a
                    // name for this membership test to find anyone.
                    var result = userDirectory.TryGetPrincipal(txtGetPrincipal.Text);
                    if (result == null)
                        ctlTestIsMemberOfGroupResults.Text = "No users or groups found.";
                    else
                        ctlTestIsMemberOfGroupResults.Text = result.IsMemberOfGroup(txtIsMemberOfGroup.Text).ToString();
                }
                catch (Exception ex)
                {
                    ctlTestIsMemberOfGroupResults.Text = string.Empty;
                    ctlTest.BoxType = InfoBoxType.Error;
                    ctlTest.Controls.Add(new HtmlEncodedLiteral("Error: " + ex.Message));
                    ctlTest.Visible = true;
                }
            };

            var btnSave = new PostBackButtonLink { InnerText = "Save" };
            btnSave.Click += (s, e) =>
            {
                // No try/catch surrounds these steps. A conversion error escapes the handler
                // before the database call, so nothing is written and the modal stays open.
                foreach (var prop in properties)
                    prop.Info.SetValue(userDirectory, Convert.ChangeType(prop.TextBox.Text, prop.Info.PropertyType), null);

                // Passing DirectoryId updates the existing row instead of creating one. The
                // directory's description becomes the stored name.
                DB.UserDirectories_CreateOrUpdateDirectory(userDirectory.GetDescription().ToString(), Persistence.SerializeToPersistedObjectXml(userDirectory), UserDirectory_Id: this.DirectoryId);
                this.CloseModalWindow();
            };

            // The test and Save rows come after the property fields. Their handlers close over the
            // same userDirectory and properties for this request.
            this.MainContent.Add(
                new SlimFormField("Test search:", txtSearch, btnTestSearch, new Div(ctlTestSearchResults)),
                new SlimFormField("Test get principal:", txtGetPrincipal, btnTestGetPrincipal, new Div(ctlTestGetPrincipalResults)),
                new SlimFormField("Test is member of group:", txtIsMemberOfGroup, btnTestIsMemberOfGroup, new Div(ctlTestIsMemberOfGroupResults)),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
