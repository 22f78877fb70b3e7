/*
 * Renders the "Containers" panel of a build page. CreateAsync loads the build's containers and
 * every container source in one database context, builds one table row per container, and hands
 * the rows to the private constructor. Initialize then shows either an empty-state paragraph or a
 * table of those rows. Each row's buttons call the two AJAX methods, which reload the container
 * inside a transaction, check the edit privilege against its application, then change or delete
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Containers
{
    internal sealed class BuildContainerList : Div
    {
        private readonly int? count;
        private readonly Builds_Extended build;
        /// <summary>
        /// Kept only so Initialize can test for an empty list; the rendered cells come from
        /// containerRows, built ahead of time.
        /// </summary>
        private readonly IList<Containers_Extended> containers;
        private readonly IEnumerable<StyledTableRow> containerRows;

        /// <summary>
        /// Private so instances come from CreateAsync, which does the database work; Initialize is
        /// synchronous and only assembles controls from what is passed in here.
        /// </summary>
        private BuildContainerList(IList<Containers_Extended> containers, Builds_Extended build, IEnumerable<StyledTableRow> packageRows, int? count)
        {
            this.build = build ?? throw new ArgumentNullException(nameof(build));
            this.containers = containers ?? throw new ArgumentNullException(nameof(containers));
            this.containerRows = packageRows ?? throw new ArgumentNullException(nameof(packageRows));
            this.count = count;

            this.Classes.Add("build-container-list");
        }

        public static async Task<BuildContainerList> CreateAsync(Builds_Extended build, int? count)
        {
            using (var db = new DB.Context())
            {
                // Only containers whose build id matches this build are returned.
                var containers = await db.Containers_GetContainersAsync(buildId: build.Build_Id);

                // All sources are read in one query rather than once per container;
                // CreateContainerRow matches them in memory by source id.
                var sources = await db.ContainerSources_GetContainerSourcesAsync();

                var packageRows = new List<StyledTableRow>();
                foreach (var container in containers)
                {
                    var row = CreateContainerRow(container, sources);
                    packageRows.Add(row);
                }

                return new BuildContainerList(containers, build, packageRows, count);
            }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return this.GetSideBySideStyleSheetResource();
        }

        protected override void Initialize()
        {
            base.Initialize();

            var heading = new TitledContainerHeading("Containers");

            // With no containers the heading is still shown with a message, and the early return
            // keeps the table from being added.
            if (this.containers.Count == 0)
            {
                this.Controls.Add(
                    new TitledContainer(
                        heading,
                        new P("There are no containers associated with this build.")
                    )
                );
                return;
            }

            // The header's four columns line up with the four cells of each row; the last,
            // unlabelled column holds the action buttons.
            this.Controls.Add(
                new TitledContainer(
                    heading,
                    new Div(
                        new StyledTable(
                            new StyledTableHeaderRow(
                                "Name",
                                "Source",
                                "Version",
                                ""
                            ),
                            this.containerRows
                        )
                    )
                )
            );
        }

        [AjaxMethod]
        private static async Task SetContainerActivation(int containerId, bool active)
        {
            using (var db = new DB.Context())
            {
                // The transaction is opened before the read so the lookup, privilege check and
                // update happen together; if the container is missing, nothing is written and the
                // transaction is never committed.
                db.BeginTransaction();

                var container = await db.Containers_GetContainerAsync(containerId);
                if (container != null)
                {
                    // The privilege check uses the application id stored on the container row, not
                    // a value from the request, and the commit below is reached only after this
                    // call returns.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Containers_Edit, appId: container.Application_Id);

                    await db.Containers_SetActiveAsync(containerId, active);

                    db.CommitTransaction();
                }
            }
        }

        [AjaxMethod]
        private static async Task DeleteContainer(int containerId)
        {
            using (var db = new DB.Context())
            {
                // Same order as SetContainerActivation: read inside the transaction, check
                // Containers_Edit on the container's application, delete, then commit.
                db.BeginTransaction();

                var container = await db.Containers_GetContainerAsync(containerId);
                if (container != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Containers_Edit, appId: container.Application_Id);

                    await db.Containers_DeleteContainerAsync(containerId);

                    db.CommitTransaction();
                }
            }
        }

        private static StyledTableRow CreateContainerRow(Containers_Extended container, IList<ContainerSources> sources)
        {
            // Null when no source has this container's source id; the source cell is then hidden
            // and its title falls back to an empty string.
            var source = sources.FirstOrDefault(s => s.ContainerSource_Id == container.ContainerSource_Id);
            // Cells are the name block, source, version and actions; for repository "web" and tag
            // "1.2" the name reads "web:1.2", and a null digest shows "(unknown digest)".
            var row = new StyledTableRow(
                new Div(
                    new Span(
                        new Img("/Resources/Images/Icons/package-romp.svg"),
                        new Span($"{container.Repository_Name}:{container.Tag_Name}")
                    )
                    { Class = "remote-container-block" },
                    new Div(container.Image_Digest?.ToString() ?? "(unknown digest)")
                    { Class = "hash" }
                ),
                new Span(container.ContainerSource_Name) { Attributes = { { "title", source?.Registry_Url ?? "" } }, Visible = source != null },
                container.Tag_Name,
                new ActionButtonContainer(GetActions())
            );
            row.Classes.Add("romp");
            return row;

            // Local iterator that captures the container. An active container gets one
            // delete-styled button that deactivates it; an inactive one gets a redo button to
            // reactivate it and a confirmed delete. So deletion is offered only after
            // deactivation.
            IEnumerable<object> GetActions()
            {
                if (container.Active_Indicator)
                {
                    yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetContainerActivation, container.Container_Id, false));
                }
                else
                {
                    yield return new SmallRedoActionButton(ActionHandlerDirective.CreateAsync<int, bool>(SetContainerActivation, container.Container_Id, true));
                    yield return new SmallDeleteActionButton(ActionHandlerDirective.CreateAsync<int>(DeleteContainer, container.Container_Id), "Are you sure you want to remove this container from the build?");
                }
            }
        }
    }
}
