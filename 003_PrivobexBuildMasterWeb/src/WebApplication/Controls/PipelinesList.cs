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

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class PipelinesList : Div
    {
        private Lazy<IList<Privobex.BuildMaster.Data.Tables.Pipelines>> getPipelines;

        public PipelinesList()
        {
            this.IsIdRequired = true;
            this.getPipelines = new Lazy<IList<Privobex.BuildMaster.Data.Tables.Pipelines>>(() => DB.Pipelines_GetPipelines(this.ApplicationId).Where(p => p.Application_Id == this.ApplicationId).ToList());
        }

        public IList<Privobex.BuildMaster.Data.Tables.Pipelines> Pipelines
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
            public PipelineInfo(Privobex.BuildMaster.Data.Tables.Pipelines p)
            {
                if (p == null)
                    throw new ArgumentNullException("p");

                this.Data = p;
                try
                {
                    this.Obj = (Pipeline)Persistence.DeserializeFromPersistedObjectXml(p.Pipeline_Configuration);
                }
                catch (Exception ex)
                {
                    this.Error = ex;
                }
            }

            public Privobex.BuildMaster.Data.Tables.Pipelines Data { get; private set; }
            public Pipeline Obj { get; private set; }
            public Exception Error { get; private set; }
        }
    }
}
