/*
 * Builds a settings page that lists every stored configuration value, grouped under a heading per
 * scope, each with an editable text box. Controls are rebuilt on every request, so that on a
 * postback each text box whose text changed saves its own value through the DB call. The Save
 * Changes click then runs after those saves, shuts the application down and redirects back to this
 * page.
 */
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Documentation;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Licensing;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [SecuredTaskRequired(SecuredTask.ManageConfiguration)]
    [CanonicalUrl("/administration/advanced-configuration")]
    [AlternateUrl("/administration/all-settings")]
    [LicenseNotRequired]
    [Tag("configuration")]
    [PageTitle("All Settings")]
    internal sealed class AdvancedConfigurationPage : BuildMasterPage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<AdvancedConfigurationPage>();

        protected override void CreateChildControls()
        {
            // The warning box is placed first in the container, so it stays above every scope
            // table added by the loop below.
            var warning = new InfoBox
            {
                BoxType = Privobex.Web.Controls.InfoBoxType.Warning,
                Controls = { new LiteralControl("This page is intended for advanced users only. Setting a parameter incorrectly may result in BuildMaster becoming unresponsive.") }
            };

            var contents = new ContentContainer(warning);

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    "All Settings"
                },
                contents
            );

            // Scopes are sorted by name, and rows within a scope keep the order the database
            // returned. For example, rows in scopes B, A, B give an A table with one row, then a B
            // table with two.
            foreach (var group in DB.Configuration_GetConfiguration().GroupBy(c => c.Scope_Name).OrderBy(c => c.Key))
            {
                contents.Controls.Add(new H2(group.Key));

                var table = new StyledTable();
                table.AddHeaderRow().AddHeaderCell("Key").AddHeaderCell("Value");
                contents.Controls.Add(table);

                foreach (var item in group)
                {
                    // AddRow starts a new row and fills its first cell with the key and
                    // description, so the AddCell below puts the text box into the second column
                    // of that same row.
                    table.AddRow().AddCell(
                        new H3(item.Key_Name),
                        new Div { InnerText = item.Description_Text }
                    );

                    var txtValue = new TextBox { Text = item.Value_Text, Width = Unit.Pixel(400) };
                    // The lambda captures this iteration's item and text box, so each box writes
                    // back only its own scope and key. ASP.NET raises change events before the
                    // button's Click, so every changed value is saved before the shutdown below.
                    txtValue.TextChanged += (s, e) =>
                    {
                        DB.Configuration_SetValue(item.Scope_Name, item.Key_Name, txtValue.Text);
                    };
                    table.AddCell(txtValue);
                }
            }

            var btnSubmit = new Button
            {
                Text = "Save Changes",
                CssClass = "button solid blue"
            };
            btnSubmit.Click += (s, e) =>
            {
                // Shutting the application down means it starts again on the next request.
                HostingEnvironment.InitiateShutdown();
                // Redirecting to this page's own URL turns the postback into a fresh GET, so a
                // browser refresh does not post the values again.
                this.Response.Redirect(BuildUrl());
            };
            contents.Controls.Add(new ActionButtonContainer(btnSubmit));
        }
    }
}
