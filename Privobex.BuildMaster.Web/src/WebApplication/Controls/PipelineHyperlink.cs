/*
 * Renders a pipeline reference as a colored block. For a valid load result it builds both a
 * permission-checked link to the pipeline overview page and a plain span with the same text and
 * colors, and the Enabled property shows exactly one of them; for an invalid result it shows an
 * error info block instead. The first two constructors only look the pipeline up in PipelineCache
 * and pass the result to the third, which builds the child controls.
 */
using System;
using System.Web.UI.HtmlControls;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PipelineHyperlink : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Both stay null when the load result is invalid, which Enabled relies on.
        /// </summary>
        private Element pipelineLink;
        private Element pipelineName;

        public PipelineHyperlink(BuildMaster.ApplicationId applicationId, string appRelativeId)
            : this(PipelineCache.GetPipeline(applicationId, appRelativeId), applicationId)
        {
        }
        public PipelineHyperlink(RaftItemId pipelineId, BuildMaster.ApplicationId? context = null)
            : this(PipelineCache.GetPipeline(pipelineId), context)
        {
        }
        public PipelineHyperlink(PipelineLoadResults info, BuildMaster.ApplicationId? context = null)
        {
            if (info.Valid)
            {
                // Shown text for both controls; unlike the error branch, no context is passed
                // here.
                var appRelativeId = info.PipelineId.ToAppRelativeId();

                // When Color is set, e.g. "#336699", the style becomes "background-color: #336699;
                // color: " plus the contrasting text color WUtil returns; an empty color leaves
                // the default style.
                this.Controls.Add(
                    this.pipelineLink = new SecuredLink
                    {
                        Class = "pipeline-block",
                        Style = string.IsNullOrEmpty(info.Pipeline.Color) ? null : $"background-color: {info.Pipeline.Color}; color: {WUtil.GetContrastingTextColor(info.Pipeline.Color)}",
                        Href = PipelineOverviewPage.BuildUrl(info.PipelineId, context),
                        Text = appRelativeId,
                        Tasks = new[]
                        {
                            Privobex.Security.BuildMasterSecuredTask.Pipelines_View,
                            Privobex.Security.BuildMasterSecuredTask.GlobalConfig_ManagePipelines
                        },
                        TaskMode = SecuredLink.TaskValidationMode.RequireAny,
                        ApplicationId = (int?)info.PipelineId.ApplicationId,
                        Visible = true
                    }
                );

                this.Controls.Add(
                    this.pipelineName = new Span(appRelativeId)
                    {
                        Class = "pipeline-block",
                        Style = string.IsNullOrEmpty(info.Pipeline.Color) ? null : $"background-color: {info.Pipeline.Color}; color: {WUtil.GetContrastingTextColor(info.Pipeline.Color)}",
                        Visible = false
                    }
                );
            }
            else
            {
                // Text is the id relative to context, or null when the result has no pipeline id;
                // the load error goes into the title tooltip.
                var errorBlock = new InfoBlock(info.PipelineId?.ToAppRelativeId(context))
                {
                    BlockType = InfoBlockType.Error
                };
                errorBlock.Attributes.Add("title", info.Error);
                this.Controls.Add(errorBlock);
            }
        }

        public bool Enabled
        {
            // Reports true when no link exists, so an invalid pipeline reads as enabled.
            get => this.pipelineLink?.Visible ?? true;
            set
            {
                if (this.pipelineLink == null)
                    return;

                this.pipelineLink.Visible = value;
                this.pipelineName.Visible = !value;
            }
        }
    }
}
