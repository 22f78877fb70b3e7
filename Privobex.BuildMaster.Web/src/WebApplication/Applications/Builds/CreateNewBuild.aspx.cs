/*
 * Creates a new build for an active release of the current application, either from a form or,
 * when the query string asks for it, automatically on load. The constructor's Load handler first
 * calls EnsureChildControls so that the fields set in CreateChildControls exist before it reads
 * them. In the automatic path, the handler rejects the release's build if exactly one active build
 * sits in its first environment, creates a promoted build and redirects. Otherwise the form's
 * Create button runs the same reject-then-create sequence for the release chosen in the picker,
 * with promotion optional. The nested DeployablesListing shows every deployable of the application
 * and marks those the release includes.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Builds;
using Privobex.BuildMaster.Web.Controls.Releases;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Builds;
using Privobex.IO;
using Privobex.Reflection;
using Privobex.Serialization;
using Privobex.Web.Configuration;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.PageState;
using Privobex.Web.Rendering;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Extensibility;
using Privobex.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.ClientResources;
using Privobex.Icons;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using VariablesPrompt = Privobex.BuildMaster.Web.WebApplication.Controls.Variables.VariablesPrompt;
namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("builds")]
    internal sealed class CreateNewBuild : BuildPageBase
    {
        /// <summary>
        /// Built in CreateChildControls from the release template's build variables; its
        /// VariablesXml is what both creation paths pass to Builds_CreateBuild.
        /// </summary>
        private VariablesPrompt ctlVariables;
        /// <summary>
        /// The release the page was opened for, or the first active release; it stays null when
        /// there are no active releases, which keeps the automatic path from running.
        /// </summary>
        private Releases_Extended release;
        /// <summary>
        /// Its SelectedValue, not the release field, decides which release the button's click
        /// handler creates the build in.
        /// </summary>
        private Privobex.BuildMaster.Web.Controls.ReleasePicker txtReleaseNumber;
        private DeployablesListing ctlDeployables;

        public CreateNewBuild()
        {
            this.Title = "Create New Build";
            this.Load += delegate
            {
                // Forces CreateChildControls to run now, so release, the picker and the variables
                // prompt are assigned before the checks below read them.
                this.EnsureChildControls();
                // After the picker auto-posts back with another release, this points the listing
                // at that release instead of the one it was built with; both null checks cover the
                // no-active-releases case, where neither control exists.
                if (ctlDeployables != null && txtReleaseNumber != null && !String.IsNullOrEmpty(txtReleaseNumber.SelectedValue))
                    ctlDeployables.ReleaseNumber = txtReleaseNumber.SelectedValue;
                // The automatic path always uses the initially chosen release and always promotes,
                // passing "Y" for both flags regardless of the form's checkboxes.
                if (AutoCreate && release != null)
                {
                    var activeBuilds = StoredProcs.Builds_GetBuilds(ApplicationId, release.Release_Number, "Active", null).Execute();
                    var b = activeBuilds.Where(r => r.Current_Promotion_Environment_Id == release.First_Environment_Id);
                    // A build is rejected only when exactly one active build is in the first
                    // environment; with zero or with two or more, nothing is rejected and creation
                    // still goes ahead.
                    if (b.Count() == 1)
                        StoredProcs.Builds_RejectBuild(ApplicationId, release.Release_Number, b.First().Build_Number, "Superseded by new build").ExecuteNonQuery();
                    var newBuild = StoredProcs.Builds_CreateBuild(ApplicationId, release.Release_Number, "Y", "Y", null, null, this.ctlVariables.VariablesXml, null, null);
                    newBuild.ExecuteNonQuery();
                    // When the create call reports an execution id, the user goes to that running
                    // execution; otherwise to the overview of the new build. Response.Redirect
                    // with one argument ends the response, so nothing after it in the request
                    // runs.
                    this.Response.Redirect(newBuild.Execution_Id is int executionId ? Pages.Executions.ExecutionInProgressPage.BuildUrl(executionId) : Pages.Applications.Builds.BuildOverviewPage.BuildUrl(ApplicationId, newBuild.Build_Id.Value));
                }
            };
        }

        public override ApplicationNavigationLinkRefs ApplicationNavigationLink
        {
            get { return ApplicationNavigationLinkRefs.Builds_NewBuild; }
        }
        protected override ResourceVersion TargetClientScriptVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }
        /// <summary>
        /// Declares that the page performs the build-creation secured task.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get { return new SecuredTask[] { SecuredTasks.Builds_CreateBuild }; }
        }
        /// <summary>
        /// True only when autoCreate equals "y" ignoring case, so "Y" works but "yes" or a missing
        /// value gives false.
        /// </summary>
        public bool AutoCreate
        {
            get { return String.Equals(this.Request.QueryString["autoCreate"], "y", StringComparison.OrdinalIgnoreCase); }
        }

        protected override void CreateChildControls()
        {
            var releases = StoredProcs.Releases_GetReleases(ApplicationId, "Active", null).Execute();

            // With no active releases the page shows only a warning that links to release creation
            // and returns, leaving every field null.
            if (!releases.Any())
            {
                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Warning,
                        Controls = 
                        {
                            new H1("There are no Active Releases"),
                            new P
                            {
                                Controls =
                                {
                                    new HtmlEncodedLiteral("You need to "),
                                    new HyperLink
                                    {
                                        NavigateUrl = Pages.Applications.Releases.CreateOrEditReleasePage.BuildUrl(ApplicationId),
                                        Text = "create a release"
                                    },
                                    new HtmlEncodedLiteral(" before you can create a build.")
                                }
                            }
                        }
                    }
                );
                return;
            }

            // Falls back to the first active release when ReleaseNumber matches none of them, for
            // example when it names a release that is no longer active.
            release = (releases.Where(r => r.Release_Number == ReleaseNumber).FirstOrDefault()) ?? releases.First();

            var app = StoredProcs.Applications_GetApplication(ApplicationId).Execute().First();

            // Read once while the controls are built, for the reject option's enabled state; the
            // click handler reads the active builds of the release picked.
            var activeBuilds = StoredProcs.Builds_GetBuilds(ApplicationId, release.Release_Number, "Active", null).Execute();

            // AutoPostBack makes a new selection post back at once, which is how the Load handler
            // gets to refresh the deployables listing.
            this.txtReleaseNumber = new Privobex.BuildMaster.Web.Controls.ReleasePicker
            {
                ApplicationId = this.ApplicationId,
                OnlyActiveReleases = true,
                SelectedReleaseNumber = this.ReleaseNumber,
                AutoPostBack = true
            };

            this.ctlDeployables = new DeployablesListing
            {
                ApplicationId = this.ApplicationId,
                ReleaseNumber = release.Release_Number
            };

            // Enabled only when the pipeline's first stage reports AllowMultipleActiveBuilds as
            // false and some active build's current environment is its first environment; if the
            // pipeline or its first stage is absent, the lifted comparison is null == false, which
            // is false, so the box stays disabled.
            var chkRejectCurrentBuild = new CheckBox
            {
                Text = "Reject Current Build in First Environment",
                Enabled = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromId(release.Pipeline_Id ?? 0)?.Stages.FirstOrDefault()?.AllowMultipleActiveBuilds == false && activeBuilds.Any(b => b.Current_Environment_Id == b.First_Environment_Id),
                Checked = true
            };

            var chkPromote = new CheckBox
            {
                Text = "Promote New Build to First Environment",
                Checked = true    
            };

            // Falls back to an empty variable list when the template or its BuildVariables are
            // missing; the value-enumeration context carries the application and release ids.
            this.ctlVariables = new VariablesPrompt(Privobex.BuildMaster.Applications.ReleaseTemplate.LoadFromRaft(this.ApplicationId, release.ReleaseTemplate_Name).ReleaseTemplate?.BuildVariables ?? new System.Collections.Generic.List<Privobex.BuildMaster.Applications.TemplateVariable>(), new Privobex.Extensibility.ListVariableSources.ValueEnumerationContext(this.ApplicationId, release.Release_Id));

            var btnCreate = new Button
            {
                CssClass = "button",
                Text = "Create New Build"
            };
            // Runs on postback after Load, so the picker's SelectedValue is the release the user
            // submitted.
            btnCreate.Click += (s, e) =>
            {
                // Stops without creating anything when a validator on the page has failed.
                if (!this.IsValid)
                    return;

                if (chkRejectCurrentBuild.Checked)
                {
                    // The current build is the one of the release picked, where the new build
                    // goes, which may not be the release the page was opened for. Filters on
                    // promotion environment here, while the checkbox's enabled state was computed
                    // from Current_Environment_Id.
                    var pickedRelease = releases.First(r => r.Release_Number == this.txtReleaseNumber.SelectedValue);
                    var currentBuilds = StoredProcs.Builds_GetBuilds(ApplicationId, pickedRelease.Release_Number, "Active", null).Execute().Where(b => b.Current_Promotion_Environment_Id == pickedRelease.First_Environment_Id);
                    // As in the automatic path, rejection happens only when exactly one such build
                    // exists.
                    if (currentBuilds.Count() == 1)
                        StoredProcs.Builds_RejectBuild(ApplicationId, pickedRelease.Release_Number, currentBuilds.First().Build_Number, "Superseded by new build").ExecuteNonQuery();
                }

                // The same flag is passed for both promotion-related arguments of
                // Builds_CreateBuild.
                var promote = chkPromote.Checked ? "Y" : "N";
                var newBuild = StoredProcs.Builds_CreateBuild(ApplicationId, this.txtReleaseNumber.SelectedValue, promote, promote, null, null, this.ctlVariables.VariablesXml, null, null);
                newBuild.ExecuteNonQuery();

                string url;
                // A promoted build goes to its execution if one was started, else to its overview
                // page.
                if (chkPromote.Checked)
                {
                    url = newBuild.Execution_Id is int executionId ? Pages.Executions.ExecutionInProgressPage.BuildUrl(executionId) : Pages.Applications.Builds.BuildOverviewPage.BuildUrl(ApplicationId, newBuild.Build_Id.Value);
                }
                else
                {
                    // An unpromoted build goes to the routed Build page; both values are
                    // URL-encoded, so a release "1.0 beta" becomes "releaseNumber=1.0+beta".
                    url = WUtil.RoutedUrl<Build>(
                        ApplicationId,
                        "releaseNumber=" + HttpUtility.UrlEncode(this.txtReleaseNumber.SelectedValue),
                        "buildNumber=" + HttpUtility.UrlEncode(newBuild.Build_Number)
                    );
                }
                this.Response.Redirect(url);
            };

            // The deployables group shows only when the application has more than one deployable,
            // and the reject checkbox's field only when the first pipeline stage reports
            // AllowMultipleActiveBuilds as true.
            this.MainContent.Add(
                new PageHeading { Title = string.Format("Create New {0} Build", release.Application_Name), Description = "A Build is an attempt at meeting the requirements of a Release." },
                new WhiteBox(
                    new FormFieldGroup(
                        "Release",
                        "Specify the Release associated with this Build.",
                        false,
                        new StandardFormField(
                            "Release:",
                            this.txtReleaseNumber
                        )
                    ),
                    new FormFieldGroup(
                        "Included Deployables",
                        "Displays the deployables included with the selected release.",
                        false,
                        new StandardFormField(
                            "Included Deployables:",
                            this.ctlDeployables
                        )
                    ) { Visible = WUtil.Applications.HasMoreThan1Deployable(this.ApplicationId) },
                    new FormFieldGroup(
                        "Variables",
                        "Provide variable values for the build.",
                        false,
                        new StandardFormField(
                            String.Empty,
                            this.ctlVariables
                        )
                    ),
                    new FormFieldGroup(
                        "Promotion Options",
                        "These options determine whether existing Builds are automatically rejected and the new build should be immediately promoted.",
                        true,
                        new StandardFormField(
                            String.Empty,
                            chkRejectCurrentBuild
                        ) { Visible = Privobex.BuildMaster.Pipelines.Pipeline.CreateFromId(release.Pipeline_Id ?? 0)?.Stages.FirstOrDefault()?.AllowMultipleActiveBuilds == true },
                        new StandardFormField(
                            String.Empty,
                            chkPromote
                        )
                    )
                ),
                new ActionButtonContainer(btnCreate)
            );
        }

        /// <summary>
        /// A div that lists the application's own and imported deployables in one table, marking
        /// each by whether the release in ReleaseNumber includes it; ApplicationId and
        /// ReleaseNumber must be set before its child controls are built.
        /// </summary>
        private class DeployablesListing : System.Web.UI.WebControls.WebControl
        {
            public int ApplicationId { get; set; }
            public string ReleaseNumber { get; set; }

            public DeployablesListing()
                : base(System.Web.UI.HtmlTextWriterTag.Div)
            {
            }

            protected override void CreateChildControls()
            {
                var ownDeployableRows = DB.Applications_GetDeployables(ApplicationId);
                var importedDeplayableRows = StoredProcs.Applications_GetImportedDeployables(ApplicationId).Execute();
                // Both queries project to the same anonymous type of id and name, so Union can
                // compare them by value and a deployable whose id and name appear in both lists is
                // shown once.
                var deployableRows = from d in ownDeployableRows
							         select new 
                                     {
                                         Deployable_Id = d.Deployable_Id,
                                         Deployable_Name = d.Deployable_Name
                                     };
              var importedDeployables = from d in importedDeplayableRows
                                  select new
                                  {
                                      Deployable_Id = d.Deployable_Id,
                                      Deployable_Name = d.Deployable_Name
                                  };

                // The merged list is sorted by name, so own and imported deployables are
                // interleaved.
                var allDeployables = deployableRows.Union(importedDeployables).OrderBy(d=> d.Deployable_Name);

                // The release id comes from a slim lookup of ReleaseNumber, and the release's
                // deployable rows are then fetched by that id.
                var releaseDeployableRows = DB.Releases_GetReleaseDeployables(this.ApplicationId, DB.Releases_GetReleaseSlim(this.ApplicationId, this.ReleaseNumber).Release_Id);
                var tbl = new BuildMasterStyledTable();
                foreach (var dep in allDeployables)
                {
                    // A deployable counts as included when its id appears among the release's
                    // deployables; the search repeats for each table row.
                    var included = releaseDeployableRows.Select(d => d.Deployable_Id).Contains(dep.Deployable_Id);
                    var row = tbl.AddRow();
                    // Each row holds a success icon for included deployables or a pending icon
                    // otherwise, a spacer, and the name built below.
                    row.AddCell(
                        new StatusImg { Status = included ? StatusType.Success : StatusType.Pending },
                        new Controls.Spacer(),
                        GetEncodedNameOrDefault(releaseDeployableRows.FirstOrDefault(d => d.Deployable_Id == dep.Deployable_Id), dep.Deployable_Name)
                    );
                    // Greys the cell of a deployable the release leaves out, alongside its pending
                    // icon.
                    if (!included)
                        tbl.LastCell.ForeColor = System.Drawing.Color.Gray;
                }
                this.Controls.Add(tbl);

                // The link to edit the release's deployables appears only for users allowed the
                // Releases_Edit task in this application.
                if (WebUserContext.Current.IsAuthorizedForTaskInApp(SecuredTasks.Releases_Edit, this.ApplicationId))
                {
                    this.Controls.Add(
                        new LiteralControl("<br />"),
                        new ImageTextHyperLink
                        {
                            NavigateUrl = Pages.Applications.Releases.CreateOrEditReleasePage.BuildUrl(this.ApplicationId, ReleaseNumber),
                            Text = string.Format("Edit Release Deployables for Release {0}...", ReleaseNumber),
                            ImageUrl = IconImage.GetIconImageUrl(PrivobexLibIcons.F3Silk.Package_go, IconDimensions.d16x16),
                            ImageLocation = ImageTextHyperLink.ImageLocations.LeftWithText
                        }
                    );
                }
            }
            /// <summary>
            /// Builds the cell's name text. With no release row it uses the catalog name. With a
            /// referenced application, deployable "Web" from "Core" release "2.1" shows as "Web
            /// (imported from Core, rel. 2.1)". With only a referenced release "2.0" it shows as
            /// "Web (2.0)"; otherwise it shows the row's name alone.
            /// </summary>
            private HtmlEncodedLiteral GetEncodedNameOrDefault(ReleaseDeployables_Extended row, string defaultName)
            {
                if (row == null)
                    return new HtmlEncodedLiteral(defaultName);
                else if (row.Referenced_Application_Id != null)
                    return new HtmlEncodedLiteral(string.Format("{0} (imported from {1}, rel. {2})", row.Deployable_Name, row.Referenced_Application_Name, row.Referenced_Release_Number));
                else if (row.Referenced_Release_Number != null)
                    return new HtmlEncodedLiteral(string.Format("{0} ({1})", row.Deployable_Name, row.Referenced_Release_Number));
                else
                    return new HtmlEncodedLiteral(row.Deployable_Name);
            }
        }
    }
}
