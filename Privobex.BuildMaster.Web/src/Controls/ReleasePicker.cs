/*
 * Fills a drop-down with an application's releases and emits a script that hands the rendered
 * element to the client-side inedobmx_ReleasePicker function. The releases come from the
 * constructor or, when none were given, from the database. Initialize builds the options in a
 * fixed order: an optional no-release entry, an optional all-releases entry, one entry per release
 * whose pipeline id parses, then a create entry that only appears for users allowed to create
 * releases. Each release option carries its pipeline name and colour as data attributes. WriteHtml
 * and Render are separate output paths that both append the startup script, and Render can also
 * wire a change handler for automatic posting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class ReleasePicker : SelectList, ISimplePostControl
    {
        private readonly IEnumerable<IReleaseData> releases;

        public ReleasePicker()
        {
        }
        /// <summary>
        /// A non-null list passed here replaces the database query in Initialize, and the
        /// active-only filter is still applied to it.
        /// </summary>
        public ReleasePicker(IEnumerable<IReleaseData> releases)
        {
            this.releases = releases;
        }

        public int ApplicationId { get; set; }
        public bool OnlyActiveReleases { get; set; }
        public string SelectedReleaseNumber { get; set; }
        public bool ShowCreateOption { get; set; }
        public bool ShowNoReleaseOption { get; set; }
        public bool AllowAllReleases { get; set; }
        public string AllReleasesText { get; set; }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);

            //fixes issue with doc ready not firing if loaded by ajax...
            writer.Write("<script type=\"text/javascript\">");
            // Doubled braces are literal braces in string.Format, so an ID of picker1 writes
            // $(function(){inedobmx_ReleasePicker('picker1');}); and this path uses the
            // server-side ID.
            writer.Write(string.Format("$(function(){{inedobmx_ReleasePicker('{0}');}});", this.ID));
            writer.Write("</script>");
        }

        protected override void Initialize()
        {
            base.Initialize();

            var releasesQuery = this.releases ?? DB.Releases_GetReleasesSlim(this.ApplicationId);
            if (this.OnlyActiveReleases)
                releasesQuery = releasesQuery.Where(r => r.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Active);

            // This entry and the all-releases entry both post an empty value, so the two cannot be
            // told apart by value alone.
            if (this.ShowNoReleaseOption)
                this.Items.Add(new SelectListItem("no release", ""));
            if (this.AllowAllReleases)
                this.Items.Add(new SelectListItem(this.AllReleasesText ?? "", ""));

            foreach (var r in releasesQuery)
            {
                // A release is left out of the list when its application and pipeline name do not
                // form a parsable pipeline id.
                var id = RaftItemId.TryParse(RaftItemType.Pipeline, (Privobex.BuildMaster.ApplicationId)(int?)r.Application_Id, r.Pipeline_Name);
                if (id==null)
                    continue;

                var wf = Pipelines.PipelineCache.GetPipeline(id);
                var item = new SelectListItem(r.Release_Name, r.Release_Number);
                item.Attributes.Add("data-wfnam", r.Pipeline_Name);
                // The null-conditional passes null as the colour when the cached pipeline has no
                // Pipeline object.
                item.Attributes.Add("data-wfcol", wf.Pipeline?.Color);

                this.Items.Add(item);
            }

            // Because && short-circuits, the permission check runs only when ShowCreateOption is
            // set.
            if (this.ShowCreateOption && 
                Security.WebUserContext.CanPerformTask(Privobex.Security.BuildMasterSecuredTask.Applications_Create_Releases, applicationId: this.ApplicationId))
            {
                var request = HttpContext.Current.Request;
                var createOption = new SelectListItem("Create...", "create");
                createOption.Attributes.Add("disabled", "disabled");
                createOption.Attributes.Add("data-url", WebApplication.Pages.Applications.Releases.CreateOrEditReleasePage.BuildUrl(this.ApplicationId, null, request.RawUrl));

                this.Items.Add(createOption);
            }

            // An explicit release number wins; when none is given and the no-release entry is
            // shown, the property is set to empty.
            if (this.SelectedReleaseNumber != null)
                this.SelectedValue = this.SelectedReleaseNumber;
            else if (this.ShowNoReleaseOption)
                this.SelectedReleaseNumber = "";
        }
        protected override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
        {
            return new[]
            {
                new Privobex.Web.ClientResources.JavascriptResource("/resources/mapped/Controls/ReleasePicker.js", Privobex.Web.ClientResources.PrivobexLibWebCR.select2)
            };
        }
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            base.Render(writer);

            //fixes issue with doc ready not firing if loaded by ajax...
            writer.Write("<script type=\"text/javascript\">");
            // Render writes ClientID rather than ID, so the script targets the id the element
            // actually has in the page.
            writer.Write(string.Format("$(function(){{inedobmx_ReleasePicker('{0}');}});", this.ClientID));
            if (this.AutoPostBack)
            {
                var onSelectchanged = "AhValidation.Submit(this,null);";

                // Passing true wraps the encoded text in double quotes, so eval receives a string
                // literal and runs the submit call on each change.
                onSelectchanged = System.Web.HttpUtility.JavaScriptStringEncode(onSelectchanged, true);


                writer.Write("$('#" + this.ClientID + "').on('change', function(){eval(" + onSelectchanged + ")})");
            }

            // This closes the last written statement whether or not the change handler was added.
            writer.Write(";");
            writer.Write("</script>");
        }
    }
}
