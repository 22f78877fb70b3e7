/*
 * Drop-down of the pipelines an application can use, built from PipelineCache and enhanced on the
 * client by a script loaded with select2. When Enabled is false it writes no select at all, only a
 * read-only colored block for the chosen pipeline.
 */
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PipelinePicker : SelectList
    {
        private BuildMaster.ApplicationId applicationId;

        public bool Enabled { get; set; } = true;

        public PipelinePicker(BuildMaster.ApplicationId applicationId, RaftItemId selectedPipeline = null)
            : base(GetItems(applicationId, selectedPipeline))
        {
            this.IsIdRequired = true;
            this.applicationId = applicationId;
        }

        /// <summary>
        /// Each item uses the app-relative id as both value and text, is marked selected when its
        /// id equals selectedPipeline, goes under the "Global Pipelines" option group if its
        /// application is global, and carries the pipeline color (null without a loaded pipeline)
        /// in a data-color attribute.
        /// </summary>
        private static IEnumerable<SelectListItem> GetItems(BuildMaster.ApplicationId applicationId, RaftItemId selectedPipeline)
        {
            return PipelineCache.GetPipelinesAccessibleToApplication(applicationId)
                .Select(p => (p, selected: p.PipelineId == selectedPipeline))
                .Select(a => (item: a, optionGroup: a.p.PipelineId.ApplicationId.IsGlobal ? "Global Pipelines" : null))
                .Select(a => (item: a, pid: a.item.p.PipelineId.ToAppRelativeId(applicationId)))
                .Select(
                    a => new SelectListItem(a.pid, a.pid, a.item.item.selected, a.item.optionGroup)
                    {
                        Attributes =
                        {
                            { "data-color", a.item.item.p.Pipeline?.Color }
                        }
                    });
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            // Script path is the type's resource path with ".js" appended, registered with select2
            // as a dependency.
            var js = WebAppExtensions.GetResourcePath(typeof(PipelinePicker)) + ".js";
            return new[]
            {
                new JavascriptResource(js, PrivobexLibCR.select2.select2_js)
            };
        }

        public override void WriteHtml(Privobex.Web.SlimHtmlTextWriter writer)
        {
            if (this.Enabled)
            {
                base.WriteHtml(writer);
                writer.Write("<script type=\"text/javascript\">");
                // The control ID is passed to the startup script, which is why the constructor
                // makes an ID required.
                writer.Write("$(function(){inedobmx_WorkflowPicker('" + this.ID + "');});");
                writer.Write("</script>");
            }
            else
            {
                // Falls back from the item matching SelectedValue to the first item flagged
                // Selected, then to the first item; an empty list writes nothing.
                var selected = this.Items.FirstOrDefault(i => i.Value == this.SelectedValue) ?? this.Items.FirstOrDefault(i => i.Selected) ?? this.Items.FirstOrDefault();
                if (selected != null)
                {
                    writer.Write("<span class=\"pipeline-block color\"");
                    if (!string.IsNullOrWhiteSpace(selected?.Attributes?["data-color"]))
                    {
                        writer.Write($" style=\"background-color: {System.Web.HttpUtility.HtmlAttributeEncode(selected.Attributes["data-color"])};\"");
                    }
                    writer.Write('>');
                    writer.Write("<span class=\"name\">");
                    writer.WriteEncodedText(selected.Text);
                    writer.Write("</span>");

                    writer.Write("</span>");
                }
            }
        }
    }
}
