/*
 * Shows an application's pipelines as a two-column table of name and description. Pipelines loads
 * on first read, so ApplicationId must be set before Initialize runs or Pipelines is read; calling
 * .Value on a null int? throws. Each load result is wrapped in a PipelineInfo. Pipelines that
 * loaded become a PipelineBlock with their description, and failed ones become an error block with
 * the error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Security;
using Privobex.BuildMaster.Web.Security;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PipelinesList : Div
    {
        /// <summary>
        /// Lazy caches the result, so the rows and the empty check in Initialize share a single
        /// load.
        /// </summary>
        private Lazy<IReadOnlyList<PipelineLoadResults>> getPipelines;

        public PipelinesList()
        {
            this.IsIdRequired = true;
            // The application's own pipelines (raft items), the invalid and inactive ones too.
            this.getPipelines = new Lazy<IReadOnlyList<PipelineLoadResults>>(() => PipelineCache.GetApplicationPipelines(this.ApplicationId.Value, includeInvalid: true, includeInactive: true));
        }

        public IReadOnlyList<PipelineLoadResults> Pipelines
        {
            get { return this.getPipelines.Value; }
        }
        public int? ApplicationId { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.Controls.Add(new StyledTable(
                new StyledTableHeaderRow("Pipeline Name", "Description"),
                from p in this.Pipelines
                let info = new PipelineInfo(p)
                select new StyledTableRow(
                    new object[]
                    {
                        info.Error == null ? (object)new PipelineBlock(info.Obj, info.Data) : InfoBlock.Error("Load Error: " + info.Data.Pipeline_Name),
                        info.Error != null ? ("Error: " + info.Error.Message) : AH.CoalesceString(info.Obj.Description, "N/A")
                    }
                ),
                new StyledTableRow("There are no pipelines configured.", "") { Visible = !this.Pipelines.Any() }
           ));
        }

        private sealed class PipelineInfo
        {
            public PipelineInfo(PipelineLoadResults p)
            {
                // When PipelineId is present, it supplies both the application id and the name.
                // Otherwise the name falls back to p.Name and Application_Id stays null. The error
                // string is wrapped in an Exception only so it can carry its message.
                this.Data = new Privobex.BuildMaster.Data.Tables.Pipelines { Application_Id = p.PipelineId?.ApplicationId.Id, Pipeline_Name = p.PipelineId?.ItemName ?? p.Name };
                this.Obj = p.Pipeline;
                if (p.Error != null)
                    this.Error = new Exception(p.Error);
            }

            public Privobex.BuildMaster.Data.Tables.Pipelines Data { get; private set; }
            public Pipeline Obj { get; private set; }
            public Exception Error { get; private set; }
        }
    }
}
