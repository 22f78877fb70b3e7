/*
 * Renders the packages attached to one build as a titled table, with row buttons that deactivate,
 * reactivate or delete a package through AJAX handlers. CreateAsync loads and sorts the packages
 * and builds every row before the control exists, so Initialize only has to assemble the heading
 * with either the table or an empty message. The private constructor leaves the async factory as
 * the only way to create the control. Both handlers follow the same order: open a transaction,
 * look up the package, check the Builds_Manage privilege for its application, write, then commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.WebApplication.Pages.Builds;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Packages
{
    internal sealed class BuildPackageList : Div
    {
        private readonly Builds_Extended build;
        private readonly IList<Packages_Extended> packages;
        private readonly IEnumerable<StyledTableRow> packageRows;

        private BuildPackageList(IList<Packages_Extended> packages, Builds_Extended build, IEnumerable<StyledTableRow> packageRows)
        {
            // Nulls are rejected here so that Initialize and the row data can be used later
            // without further checks.
            this.build = build ?? throw new ArgumentNullException(nameof(build));
            this.packages = packages ?? throw new ArgumentNullException(nameof(packages));
            this.packageRows = packageRows ?? throw new ArgumentNullException(nameof(packageRows));

            this.Classes.Add("build-package-list");
        }

        public static async Task<BuildPackageList> CreateAsync(Builds_Extended build)
        {
            using (var db = new DB.Context())
            {
                // Sorts by Active_Indicator descending, then by name within each indicator value;
                // ToList takes one snapshot so the count check and the rows agree, and it runs
                // before the context is disposed.
                var packages = (await db.Packages_GetPackagesAsync(build.Build_Id))
                    .OrderByDescending(p => p.Active_Indicator)
                    .ThenBy(p => p.Package_Name)
                    .ToList();

                // Rows are built eagerly inside the using block, while the loaded package data is
                // at hand.
                var packageRows = new List<StyledTableRow>();
                foreach (var r in packages)
                {
                    packageRows.Add(CreatePackageRow(r));
                }

                return new BuildPackageList(packages, build, packageRows);
            }
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return this.GetSideBySideStyleSheetResource();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The same heading serves both the empty and the table layouts; its "add package" link
            // is shown only while the build status is Active.
            var heading = new TitledContainerHeading(
                "Packages",
                new ModalHyperLink(
                    AddPackagePage.BuildUrl(this.build.Build_Id),
                    "add package"
                )
                {
                    Visible = this.build.BuildStatus_Name == BuildStatus.Active
                }
            );

            // With zero packages a message replaces the table, and the early return keeps an empty
            // table from being added as well.
            if (this.packages.Count == 0)
            {
                this.Controls.Add(
                    new TitledContainer(
                        heading,
                        new P("There are no packages associated with this build.")
                    )
                );
                return;
            }

            this.Controls.Add(
                new TitledContainer(
                    heading,
                    new Div(
                        new StyledTable(
                            new StyledTableHeaderRow(
                                "Name",
                                "Source",
                                ""
                            ),
                            this.packageRows
                        )
                    )
                )
            );
        }

        private static StyledTableRow CreatePackageRow(Packages_Extended package)
        {
            // Each row has three cells: the name and version block, the source name with the feed
            // URL as its hover title, and the action buttons.
            var row = new StyledTableRow(
                new Div(
                    RemotePackageBlock.Create(package)
                ),
                new Span(package.PackageSource_Name)
                {
                    Attributes =
                    {
                        ["title"] = package.Feed_Url
                    }
                },
                new ActionButtonContainer(GetActionButtons())
            )
            {
                Classes = { "romp" }
            };

            // Negates the indicator and casts the result to bool; inactive rows get the "inactive"
            // class on top of "romp".
            if ((bool)!package.Active_Indicator)
                row.Classes.Add("inactive");

            return row;

            // A local iterator that captures the package, so each row's buttons carry that row's
            // Package_Id.
            IEnumerable<object> GetActionButtons()
            {
                if ((bool)package.Active_Indicator)
                {
                    // For an active package, the delete-styled button only deactivates it by
                    // passing false; nothing is removed.
                    yield return new SmallDeleteActionButton(
                        ActionHandlerDirective.CreateAsync(SetPackageActivation, package.Package_Id, false)
                    );
                }
                else
                {
                    yield return new SmallRedoActionButton(
                        ActionHandlerDirective.CreateAsync(SetPackageActivation, package.Package_Id, true)
                    );
                    // Only inactive packages can be deleted, and the prompt must be confirmed
                    // before the delete call is made.
                    yield return new SmallDeleteActionButton(
                        ActionHandlerDirective.CreateAsync(DeletePackage, package.Package_Id),
                        "Are you sure you want to remove this package from the build?"
                    );
                }
            }
        }

        [AjaxMethod]
        private static async Task SetPackageActivation(int packageId, bool active)
        {
            using (var db = new DB.Context())
            {
                // The transaction is opened before the lookup, so the read, the privilege check
                // and the write belong to one unit.
                db.BeginTransaction();

                var package = await db.Packages_GetPackageAsync(packageId);
                if (package != null)
                {
                    // The privilege is checked against the package's own application, which is why
                    // the lookup has to come first.
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Builds_Manage, applicationId: package.Application_Id);
                    // The bool is cast to YNIndicator before it is stored.
                    await db.Packages_SetActiveAsync(packageId, (YNIndicator)active);

                    // The commit happens only inside this branch; when no package is found,
                    // nothing is written or committed.
                    db.CommitTransaction();
                }
            }
        }

        [AjaxMethod]
        private static async Task DeletePackage(int packageId)
        {
            using (var db = new DB.Context())
            {
                db.BeginTransaction();

                // The same sequence as SetPackageActivation: look up first so the privilege check
                // can use the package's application.
                var package = await db.Packages_GetPackageAsync(packageId);
                if (package != null)
                {
                    WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Builds_Manage, applicationId: package.Application_Id);
                    await db.Packages_DeletePackageAsync(packageId);

                    // Reached only after the privilege check and the delete have both run.
                    db.CommitTransaction();
                }
            }
        }
    }
}
