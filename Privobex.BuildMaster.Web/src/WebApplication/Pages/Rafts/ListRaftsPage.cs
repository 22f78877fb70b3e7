/*
 * Lists every raft for administrators with its description and links to browse, export or delete
 * it, and warns when the raft named Default is missing or is the only raft. TryGetRaft turns each
 * stored row into a repository object and reports a deserialization failure instead of throwing,
 * so one broken configuration shows as an error row instead of failing the whole page. The nested
 * handler sends a raft's contents to the browser as a zip download.
 */
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Scripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.TextTemplates;
using Privobex.Extensibility.RaftRepositories;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using System;
using B = Privobex.Web.Controls.SimpleHtml.B;
using Tables = Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.Serialization;
using System.Collections.Generic;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    [PageTitle("Rafts Overview")]
    [CanonicalUrl("/rafts")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageRafts)]
    internal sealed class ListRaftsPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ListRaftsPage>();

        protected override void CreateChildControls()
        {
            // The RaftId cache is cleared each time the page is built, before the rafts are read.
            RaftId.InvalidateCache();

            var allRafts = new StyledTable(
                new StyledTableHeaderRow("Name", "Details", new StyledTableHeaderCell())
            );

            bool defaultRaftExists = false;
            int raftCount = 0;
            // Besides adding rows, the loop counts rafts and records whether any of them is the
            // default raft; both values decide which warning boxes are shown below.
            foreach (var raft in DB.Rafts_GetRafts())
            {
                raftCount++;

                var raftId = new RaftId(raft.Raft_Id, raft.Raft_Name);
                var (raftImpl, error) = TryGetRaft(raft);

                var nameCell = new StyledTableCell(new ModalHyperLink(EditRaftPage.BuildUrl(raftId), raft.Raft_Name));
                // When TryGetRaft fails, raftImpl is null and error holds the exception, so the
                // cell shows the exception's message in place of a description.
                object description = raftImpl == null ? InfoBlock.Error("Error: ", new I(error.Message)) : (object)new LiteralHtml(raftImpl.GetDescription().ToHtml(), false);
                defaultRaftExists = defaultRaftExists || raftId.IsDefault;

                // The action links use a RaftId built from the id alone, while the name link above
                // uses the id-and-name form.
                allRafts.Rows.Add(
                    new StyledTableRow(
                        nameCell,
                        description,
                        new ActionButtonContainer(new A(ListRaftItemsPage.BuildUrl(new RaftId(raft.Raft_Id), default(ApplicationId)), "browse"), " | ", new A(DownloadRaftHandler.BuildUrl(new RaftId(raft.Raft_Id)), "export as zip"), " | ", new ModalHyperLink(DeleteRaftPage.BuildUrl(new RaftId(raft.Raft_Id)), "delete"))
                    )
                );
            }

            // The advanced-feature warning is shown only when the default raft is the single raft
            // in the list.
            this.MainContent.Add(
                new BreadcrumbBanner { { "Administration", AdministrationOverviewPage.BuildUrl() }, this.Title },
                new ContentContainer(
                    new InfoBox(InfoBoxType.Warning, new H2("Rafts are an advanced feature"), "If you are just getting started with BuildMaster, you should revisit this feature once you've familiarized yourself with the other components.")
                    {
                        Visible = defaultRaftExists && raftCount == 1
                    },
                    InfoBox.Info(new P(PrivobexDocsLink.Rafts("Raft Repositories"), " are used to store your plans, scripts, pipelines, release templates, and other configuration.")),
                    new InfoBox(InfoBoxType.Error, new H2("The \"Default\" raft does not exist"), new P("This can cause a lot of problems, as BuildMaster relies on a raft named \"Default\" for storing items that explicit specify a raft name. "), new P("Please ", new ModalHyperLink(SelectRaftTypePage.BuildUrl(), "Create a Raft"), " named \"Default\"."))
                    {
                        // Shown whenever no listed raft reports IsDefault, which includes the case
                        // where there are no rafts at all.
                        Visible = !defaultRaftExists
                    },
                    allRafts,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(SelectRaftTypePage.BuildUrl(), "Create Raft")
                    )
                )
            );
        }

        /// <summary>
        /// Exactly one member of the returned pair is non-null: the repository, or the exception
        /// that prevented building it.
        /// </summary>
        internal static (RaftRepository2 raft, Exception error) TryGetRaft(Tables.Rafts raft)
        {
            if (raft.Raft_Configuration == null)
            {
                // A null configuration means the database-backed repository, which is built here
                // with the raft's id.
                return (new DatabaseRaftRepository2(raft.Raft_Id), null);
            }
            else
            {
                try
                {
                    return ((RaftRepository2)Persistence.DeserializeFromPersistedObjectXml(raft.Raft_Configuration), null);
                }
                catch (Exception ex)
                {
                    // The exception is returned, not rethrown, so the caller can go on listing the
                    // remaining rafts.
                    return (null, ex);
                }
            }
        }

        /// <summary>
        /// This handler requires the same secured task as the page; BuildUrl produces the link used
        /// by "export as zip".
        /// </summary>
        [CanonicalUrl("/handlers/download-raft")]
        [SecuredTaskRequired(BuildMasterSecuredTask.ManageRafts)]
        private sealed class DownloadRaftHandler : SimpleAsyncHandler
        {
            [IdQueryStringArgument]
            public RaftId RaftId { get; set; }

            public static string BuildUrl(RaftId raftId) => HttpArgumentProvider.BuildUrl<DownloadRaftHandler>(new KeyValuePair<string, object>(nameof(RaftId), raftId));

            protected override async Task ProcessRequestAsync(HttpContext context)
            {
                using (var raft = await Factory.CreateRaftAsync(this.RaftId))
                {
                    // A missing raft fails the request before any header is written.
                    if (raft == null)
                        throw new InvalidOperationException("Raft not found.");

                    context.Response.Clear();
                    // The raft name becomes the file name, so a raft named Default downloads as
                    // "Default.zip".
                    context.Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + raft.RaftName + ".zip\"");
                    context.Response.ContentType = Privobex.Web.MimeMapping.GetMimeMapping(".zip");

                    // The zip is written to a temporary stream first so that its full length is
                    // known for the Content-Length header before any byte is sent.
                    using (var rubbishStream = TemporaryStream.Create(10_000))
                    {
                        await raft.SaveToZipAsync(rubbishStream);

                        // Rewinds after writing; without this the copy would start at the end of
                        // the stream and send an empty body.
                        rubbishStream.Position = 0;
                        // With buffering off, the copied bytes go to the client as they are
                        // written instead of being held until the response ends.
                        context.Response.BufferOutput = false;
                        context.Response.AppendHeader("Content-Length", rubbishStream.Length.ToString());
                        await rubbishStream.CopyToAsync(context.Response.OutputStream);
                    }
                }
            }
        }
    }
}
