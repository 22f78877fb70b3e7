using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Packages;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications
{
    partial class CreateNewApplication62Page
    {
        /// <summary>
        /// Renders the templates package source's application templates (the versions this server can
        /// import, as on the apply-template page) and samples, the newest version of each, as tiles
        /// that open the create-from-template page.
        /// </summary>
        private static async Task GetTemplates(HttpContext context)
        {
            var client = await ProGetClient.TryCreateTemplatesSourceAsync();
            var packages = (await client.UpackFeed.ListPackageVersionsAsync())
                .Select(p => new { version = p, tags = (p.Tags ?? string.Empty).Split(';') })
                .Where(a => a.tags.Contains("template", StringComparer.OrdinalIgnoreCase) && a.version.Version.Major == ExportTemplatePage.AppTemplatCompatVersionMaj && a.version.Version.Minor <= ExportTemplatePage.AppTemplatCompatVersionMin || a.tags.Contains("sample"))
                .OrderByDescending(a => a.version.Version)
                .GroupBy(a => a.version.FullName.ToString())
                .Select(g => g.First())
                .OrderBy(a => a.version.Title ?? a.version.Name)
                .ToList();

            ISimpleControl tiles(bool samples) => new Div(
                from a in packages
                let isSample = a.tags.Contains("sample")
                where isSample == samples
                select new ApplicationTemplateBlock(
                    a.version.Title ?? a.version.Name,
                    a.version.Description,
                    CreateApplcationFromTemplatePage.BuildUrl(a.version.FullName.ToString(), a.version.Version.ToString(), a.version.Title, isSample),
                    a.version.Icon
                )
            ) { Class = "template-container" };

            new SimpleVirtualCompositeControl(
                new TitledContainer("Application Templates", packages.Any(a => !a.tags.Contains("sample")) ? tiles(false) : new P("The templates package source holds no application templates.")),
                new TitledContainer("Sample Applications", tiles(true)) { Visible = packages.Any(a => a.tags.Contains("sample")) }
            ).WriteHtml(new SlimHtmlTextWriter(context.Response.Output));
        }
    }
}
